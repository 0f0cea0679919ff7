namespace UMS.Data.Models.Absence
{
    /// <summary>A student's grade, as the grades table of the student page shows it.</summary>
    public class Grades
    {
    }
}
