using System.Data.Common;
using UMS.Data.Models.Absence;

namespace UMS.Data.Controllers.Absence.Generators
{
    public static class GradesGenerator
    {
        /// <summary>The student's grades given in the period.</summary>
        public static IEnumerable<Grades> GenerateGrades(DbConnection connection, int SLI_ID, DateTime fromDate, DateTime toDate)
        {
            throw new NotImplementedException("Grades are not yet generated.");
        }
    }
}
