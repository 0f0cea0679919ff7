/*
 * Links an SLI_ID to a Pap_Users_ID from StartDate onward; EndDate alone may be null, and the
 * remaining fields carry display details such as name, category, module and grouping codes.
 */
namespace GuardianWebCore.Models
{
    public class HistoryConnection
    {
        public int SLI_ID { get; set; }
        public int Pap_Users_ID { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        public string FullName { get; set; }
        public string CategoryCode { get; set; }
        public List<GroupingCode> GroupingCodes { get; set; }
        public string Module { get; set; }
    }
}
