using System.Data.Common;
using UMS.Data.Models.Absence.Students;

namespace UMS.Data.Controllers.Absence.Generators
{
    /// <summary>A student's lesson minutes in a period, week by week, by attendance status.</summary>
    public static class BarChartGenerator
    {
        public static List<StudentAbsenceWeek> GenerateStudentBarChart(DbConnection connection, int SLI_ID, DateTime fromDate, DateTime toDate, string sqlSentence)
        {
            throw new NotImplementedException("The bar chart is not yet generated.");
        }
    }
}
