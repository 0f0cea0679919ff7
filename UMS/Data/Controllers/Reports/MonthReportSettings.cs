using UMS.Data.Models.Absence.Students;

namespace UMS.Data.Controllers.Reports
{
    /// <summary>What one student's month report shows: the period, the student, the contact and the days.</summary>
    public class MonthReportSettings
    {
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string LegalNotice { get; set; }
        public string SchoolName { get; set; }
        public StudentAbsenceDayWithReasons[] StudentDays { get; set; }
        /// <summary>Minutes in one lesson; the report counts lessons as minutes divided by this.</summary>
        public double LessonLength { get; set; }
        public ContactPersonInfo ContactPersonInfo { get; set; }
        public StudentInfo StudentInfo { get; set; }
    }

    public class ContactPersonInfo
    {
        public string municipalCode { get; set; }
        public string contactFullName { get; set; }
    }

    public class StudentInfo
    {
        public int SLI_ID { get; set; }
        public string Username { get; set; }
        public string fullName { get; set; }
        public string ssn { get; set; }
        public string categorycode { get; set; }
        public string[] activites { get; set; }
        public string[] activityTypes { get; set; }
    }
}
