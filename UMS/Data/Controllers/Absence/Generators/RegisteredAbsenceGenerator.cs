using System.Data.Common;
using UMS.Data.Models.Absence;

namespace UMS.Data.Controllers.Absence.Generators
{
    /// <summary>A student's registered lessons in a period with their status and notes.</summary>
    public static class RegisteredAbsenceGenerator
    {
        public static IEnumerable<AbsenceEvent> GenerateStudentRegisteredAbsence(DbConnection connection, int SLI_ID, DateTime fromDate, DateTime toDate,
            bool includePresent, string sqlSentence, bool includeNotes, bool includeFuture)
        {
            throw new NotImplementedException("Registered absence is not yet generated.");
        }
    }
}
