using System.Data.Common;
using UMS.Common.Absence;
using UMS.Data.Models.Absence;

namespace UMS.Data.Controllers.Absence.Generators
{
    /// <summary>A student's registered lessons in a period with their status and notes.</summary>
    public static class RegisteredAbsenceGenerator
    {
        /// <param name="includePresent">false: lessons where the student was present are left out</param>
        /// <param name="includeNotes">the notes on the lessons: the student's reason, the office's note and the teacher's note</param>
        /// <param name="includeFuture">false: only lessons that have started by now</param>
        public static IEnumerable<AbsenceEvent> GenerateStudentRegisteredAbsence(DbConnection connection, int SLI_ID, DateTime fromDate, DateTime toDate,
            bool includePresent, string sqlSentence, bool includeNotes, bool includeFuture)
        {
            return StudentLessons.Read(connection, new List<int> { SLI_ID }, fromDate, toDate, sqlSentence, includeFuture, includeNotes)
                .Where(l => includePresent || l.Status != AbsenceCodes.Present)
                .Select(l =>
                {
                    var reasons = l.Notes.Where(n => n.NoteType == StudentLessons.StudentReason).ToList();
                    var teacherNote = l.Notes.LastOrDefault(n => n.NoteType == StudentLessons.TeacherNote || n.NoteType == StudentLessons.InternalNote);
                    return new AbsenceEvent
                    {
                        EventId = l.EventId.ToString(),
                        ServerId = l.ServerId,
                        LessonNumber = l.LessonNumber,
                        StartDate = l.Start.Date,
                        StartTime = l.Start,
                        EndTime = l.End,
                        Status = l.Status,
                        MinutesAbsence = StudentLessons.AbsentMinutes(l),
                        ActivityDescription = l.ActivityDescription,
                        ActivityDisplayName = l.ActivityDisplayName,
                        StudentReason = string.Join(", ", reasons.Select(n => n.Text)),
                        ReasonMaxreceivetimestamp = reasons.Count == 0 ? null : reasons.Max(n => n.CreateTime),
                        Note = teacherNote?.Text ?? "",
                        NoteType = teacherNote?.NoteType ?? StudentLessons.TeacherNote,
                        NoteOwner = teacherNote?.Owner ?? "",
                        AdminNote = string.Join(", ", l.Notes.Where(n => n.NoteType == StudentLessons.AdminNote).Select(n => n.Text))
                    };
                }).ToList();
        }
    }
}
