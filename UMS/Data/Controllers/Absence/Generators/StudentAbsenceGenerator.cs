using System.Data.Common;
using UMS.Data.Models.Absence.Students;

namespace UMS.Data.Controllers.Absence.Generators
{
    /// <summary>Sums a student's lesson minutes in a period by attendance status.</summary>
    public static class StudentAbsenceGenerator
    {
        /// <param name="sqlSentence">extra condition on the students' rows ("And ..."), from the web settings</param>
        public static StudentAbsence GenerateStudentAbsence(DbConnection connection, int SLI_ID, DateTime fromDate, DateTime toDate, string sqlSentence)
        {
            throw new NotImplementedException("Student absence is not yet generated.");
        }

        /// <summary>The activities (and their types) each of the students had in the period.</summary>
        public static List<StudentAbsencePrActivity> GenerateStudentAbsencePrActivity(DbConnection connection, List<int> SLI_IDs, DateTime fromDate, DateTime toDate, string sqlSentence)
        {
            throw new NotImplementedException("Student activities are not yet generated.");
        }
    }
}
