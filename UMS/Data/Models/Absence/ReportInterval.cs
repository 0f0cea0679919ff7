namespace UMS.Data.Models.Absence
{
    /// <summary>A report period: its first and last day, and the kind of period it was made from.</summary>
    public class ReportInterval
    {
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public ReportIntervalEnum Type { get; set; }
    }
}
