namespace UMS.Data.Models.Absence.ExtendedMunicipalityAccess
{
    /// <summary>What a municipality with extended access sees of a student beside the absence.</summary>
    public class ExtendedMunicipalityAccess
    {
        public string MunicipalCode { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public DanishEducationModuleTestStatus DanishEducationModuleTestStatus { get; set; }
    }

    /// <summary>The student's state in the Danish education's module tests.</summary>
    public class DanishEducationModuleTestStatus
    {
        /// <summary>The last module test held, its day, and whether the student attended it (present or late).</summary>
        public string LastModuleTest { get; set; }
        public DateTime? LastModuleTestDate { get; set; }
        public bool LastModuleTestAttended { get; set; }
        /// <summary>The next module test to come, and its day.</summary>
        public string NextModuleTest { get; set; }
        public DateTime? NextModuleTestDate { get; set; }
    }
}
