using System.Data.Common;
using System.Globalization;
using UMS.Data.Models.Absence.Students;

namespace UMS.Data.Controllers.Absence.Generators
{
    /// <summary>A student's lesson minutes in a period, week by week, by attendance status.</summary>
    public static class BarChartGenerator
    {
        /// <summary>One entry per ISO week that had lessons started by now, in week order, summed as StudentAbsenceGenerator sums the period.</summary>
        public static List<StudentAbsenceWeek> GenerateStudentBarChart(DbConnection connection, int SLI_ID, DateTime fromDate, DateTime toDate, string sqlSentence)
        {
            return StudentLessons.Read(connection, new List<int> { SLI_ID }, fromDate, toDate, sqlSentence, false, false)
                .GroupBy(l => (Year: ISOWeek.GetYear(l.Start), Week: ISOWeek.GetWeekOfYear(l.Start)))
                .OrderBy(g => g.Key)
                .Select(g => StudentAbsenceGenerator.Sum(new StudentAbsenceWeek { Year = g.Key.Year, Week = g.Key.Week }, g))
                .ToList();
        }
    }
}
