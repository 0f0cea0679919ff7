/*
 * Plain data holders for student and absence views. Student carries identity, contact and status
 * fields plus its list of HistoryConnection entries, and AbsenceData describes one absence row.
 * Labels, ShowLabels, PieChartDataProps and AbsenceColors hold display text, visibility flags,
 * chart numbers and color strings. The only logic here is AbsencePercentAsString, which formats
 * AbsencePercent each time it is read.
 */
namespace GuardianWebCore.Models
{
    public class Student
    {
        public string STUDIENR { get; set; }
        public string FullName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Adresse { get; set; }
        public string City { get; set; }
        public string PostNummer { get; set; }
        public int SLI_ID { get; set; }
        public bool FoundChange { get; set; }
        public float AbsencePercent { get; set; }
        /// <summary>
        /// Derived on every read, never stored: AbsencePercent is widened to double and rounded to
        /// two decimals (midpoint to even), so 12.3456 gives "12.35" and 12.5 gives "12.5".
        /// ToString uses the current culture, so the decimal separator may be a comma.
        /// </summary>
        public string AbsencePercentAsString
        {
            get
            {
                return Math.Round((double)AbsencePercent, 2).ToString();
            }
        }
        public string IDFromAdminSystem { get; set; }
        public string CPR { get; set; }
        public string BirthDay { get; set; }
        public string CategoryCode { get; set; }
        public string PhoneNumber { get; set; }
        public string MobilePhone { get; set; }
        public bool IsActive { get; set; }
        public string AutomaticLastUpdated { get; set; }
        public string DURetStartDate { get; set; }
        public string DURetEndDate { get; set; }
        public string CurrentModule { get; set; }
        /// <summary>
        /// Not initialized here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<HistoryConnection> HistoryConnection { get; set; }
    }

    public class AbsenceData
    {
        public string Dato { get; set; }
        public string Time { get; set; }
        public string LektionsNr { get; set; }
        public string Skemabegivenhed_id { get; set; }
        public int Skemabrikkeradminservers_id { get; set; }
        public int Status { get; set; }
        public string Owner { get; set; }
        public string ActivityDescription { get; set; }
        public string ActivityDisplayName { get; set; }
        public string ReasonText { get; set; }
        public bool ReasonActive { get; set; }
        public string ReasonIconTooltip { get; set; }
        /// <summary>
        /// Nullable, unlike the other fields, so a missing timestamp stays null instead of
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? ReasonMaxreceivetimestamp { get; set; }
        public string Note { get; set; }
        public string AdminNote { get; set; }
        public int AbsenceInMinutes { get; set; }
        public string AbsenceColor { get; set; }
    }

    public class Labels
    {
        public string PresentLabel { get; set; }
        public string LateLabel { get; set; }
        public string LegalLabel { get; set; }
        public string IllegalLabel { get; set; }
    }

    public class ShowLabels
    {
        public bool AbsenceShowLegal { get; set; }
        public bool AbsenceShowIllegal { get; set; }
        public bool AbsenceShowLate { get; set; }
    }

    /// <summary>
    /// Nothing here ties the five floats together; Total is not computed from the other four.
    /// </summary>
    public class PieChartDataProps
    {
        public float Late { get; set; }
        public float Illegal { get; set; }
        public float Legal { get; set; }
        public float Total { get; set; }
        public float Present { get; set; }
    }

    /// <summary>
    /// Colors are plain strings, passed on without parsing or validation.
    /// </summary>
    public class AbsenceColors
    {
        public string AttendedColor { get; set; }
        public string TooLateColor { get; set; }
        public string IllegalAbsenceColor { get; set; }
        public string ApprovedAbsenceColor { get; set; }
    }
}
