namespace UMS.Data.Models.Absence
{
    /// <summary>A student's grade, as the grades table of the student page shows it.</summary>
    public class Grades
    {
        public DateTime Date { get; set; }
        public string Subject { get; set; }
        public string GradeType { get; set; }
        public string Grade { get; set; }
    }
}
