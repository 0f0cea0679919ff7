namespace UMS.Data.Models.Absence.ExtendedMunicipalityAccess
{
    /// <summary>What a municipality with extended access sees of a student beside the absence.</summary>
    public class ExtendedMunicipalityAccess
    {
        public DanishEducationModuleTestStatus DanishEducationModuleTestStatus { get; set; }
    }

    /// <summary>The student's state in the Danish education's module tests.</summary>
    public class DanishEducationModuleTestStatus
    {
    }
}
