using UMS.Common;

namespace UMS.Data.Models
{
    /// <summary>An external program's process that a UMS program started (a row of PIDs).</summary>
    public class ProcessInstance
    {
        public int ID { get; set; }
        public int PID { get; set; }
        public UMSPrograms UMSProgram { get; set; }
    }

    /// <summary>External programs the UMS programs start and kill (PIDs.ExternalProgram).</summary>
    public enum ExternalPrograms
    {
        iMacros,
        Excel
    }
}
