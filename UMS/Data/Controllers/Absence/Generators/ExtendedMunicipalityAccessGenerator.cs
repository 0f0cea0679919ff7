using System.Data.Common;
using UMS.Data.Models.Absence.ExtendedMunicipalityAccess;

namespace UMS.Data.Controllers.Absence.Generators
{
    public static class ExtendedMunicipalityAccessGenerator
    {
        /// <summary>What the municipality may see of the student, or null when it has no extended access to it.</summary>
        public static ExtendedMunicipalityAccess GetExtendedMunicipalityAccess(DbConnection connection, int SLI_ID)
        {
            throw new NotImplementedException("Extended municipality access is not yet read.");
        }

        public static DanishEducationModuleTestStatus GetDanishEducationModuleTestStatus(DbConnection connection, int SLI_ID)
        {
            throw new NotImplementedException("Module test status is not yet read.");
        }
    }
}
