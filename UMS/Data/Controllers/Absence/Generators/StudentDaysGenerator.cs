using System.Data.Common;
using UMS.Data.Models.Absence.Students;

namespace UMS.Data.Controllers.Absence.Generators
{
    /// <summary>Students' days in a period: lesson minutes, absent minutes and the reasons given.</summary>
    public static class StudentDaysGenerator
    {
        public static StudentAbsenceDaysInfo GenerateStudentDays(DbConnection connection, int SLI_ID, DateTime fromDate, DateTime toDate, string sqlSentence)
        {
            throw new NotImplementedException("Student days are not yet generated.");
        }

        public static List<StudentAbsenceDaysInfo> GenerateStudentDays(DbConnection connection, List<int> SLI_IDs, DateTime fromDate, DateTime toDate, string sqlSentence)
        {
            throw new NotImplementedException("Student days are not yet generated.");
        }
    }
}
