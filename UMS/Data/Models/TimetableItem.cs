/*
 * A plain data holder with only auto-properties and no logic; its one outside type, LanguageTypes,
 * comes from UMS.Common. Each entry's dates and times are held twice, as text (TimeTableDate,
 * StartTime and the like) and as DateTime values (the TimeTableReal properties), and nothing in
 * the class keeps the two forms in step, so whoever fills an item must set both.
 */
using UMS.Common;

namespace UMS.Data.Models
{
    /// <summary>
    /// One timetable entry as the timetable library builds it: one item per timetable event,
    /// its texts formatted by the admin server's format and content settings.
    /// </summary>
    public class TimetableItem
    {
        public int FormatAndContent_ID { get; set; }
        public LanguageTypes LanguageID { get; set; }
        public string Color { get; set; }
        public bool SetCategory { get; set; }
        public int WhenUpdatedNotifyInterval { get; set; }
        public string TimeTableDate { get; set; }
        public string TimeTableEndDate { get; set; }
        /// <summary>
        /// Setting these does not change the string dates above, and setting those does not change
        /// these.
        /// </summary>
        public DateTime TimeTableRealDate { get; set; }
        public DateTime TimeTableRealEndDate { get; set; }
        public DateTime TimeTableRealStartDateTime { get; set; }
        public DateTime TimeTableRealEndDateTime { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public string Teacher { get; set; }
        public string Body { get; set; }
        public int AdminServerId { get; set; }
        public string TimetableId { get; set; }
        public string LessonNumberStr { get; set; }
        public string Activity { get; set; }
        public string ActivityDescription { get; set; }
        public string ActivityShortDescription { get; set; }
        public bool TimeTableBlocked { get; set; }
        public string Homework { get; set; }
        public string Comment { get; set; }
        public string Label { get; set; }
        public string BlockType { get; set; }
        public string Room { get; set; }
        /// <summary>
        /// These are separate from Homework and Comment, and neither pair is copied into the other
        /// here.
        /// </summary>
        public string UmsHomework { get; set; }
        public string UmsComment { get; set; }
        public bool Verified { get; set; }
        /// <summary>
        /// These are plain ints with no range check, so whatever a caller sets is kept.
        /// </summary>
        public int AbsenceStatus { get; set; }
        public int AbsenceTooLate { get; set; }
        public bool AllowAbsence { get; set; }
        public bool AllDayEvent { get; set; }
        public bool OtherActivity { get; set; }
        public bool ExamEvent { get; set; }
        public bool Censor { get; set; }
        public bool IsPrivate { get; set; }
        public bool MultipleDayEvent { get; set; }
        /// <summary>
        /// The counts default to 0 and are not derived from the Teacher, Room or Activity text of
        /// the item.
        /// </summary>
        public int NumberOfParticipants { get; set; }
        public int NumberOfTeachers { get; set; }
        public int NumberOfRooms { get; set; }
        public int NumberOfActivities { get; set; }
        public int NumberOfCourses { get; set; }
        public DateTime WhenUpdated { get; set; }
        public string NoSubject { get; set; }
    }
}
