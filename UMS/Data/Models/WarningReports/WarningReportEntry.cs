using UMS.Common.SMS;

namespace UMS.Data.Models.WarningReports
{
    /// <summary>One absence warning sent to a student (table Absence_Reports_WarningsLog).</summary>
    public class WarningReportEntry
    {
        public int SLI_ID { get; set; }
        public string FullName { get; set; }
        public DateTimeOffset SentDate { get; set; }
        public AbsenceWarningReportEntryID EntryID { get; set; }
    }
}
