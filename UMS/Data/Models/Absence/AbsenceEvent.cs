/*
 * Carries one student's attendance record for one lesson: event and server ids, times, status,
 * absent minutes, activity texts, the student's reason and the notes. It holds no logic of its
 * own, so whatever code fills it sets every value.
 */
using UMS.Common.Absence;

namespace UMS.Data.Models.Absence
{
    /// <summary>One registered absence (or attendance) of a student in one lesson, with its notes.</summary>
    public class AbsenceEvent
    {
        public string EventId { get; set; }
        public int ServerId { get; set; }
        public string LessonNumber { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public AbsenceCodes Status { get; set; }
        public int MinutesAbsence { get; set; }
        public string ActivityDescription { get; set; }
        public string ActivityDisplayName { get; set; }
        public string StudentReason { get; set; }
        public DateTime? ReasonMaxreceivetimestamp { get; set; }
        public string Note { get; set; }
        public int NoteType { get; set; }
        public string NoteOwner { get; set; }
        public string AdminNote { get; set; }
    }
}
