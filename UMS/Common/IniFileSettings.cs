namespace UMS.Common.IniFileSettings
{
    /// <summary>
    /// The ini-files file of a program: the instances (ini files) it runs, and how many may run at once per program.
    /// </summary>
    public class IniFilesSetting
    {
        public List<IniFile> IniFiles { get; set; } = new();
        public List<Concurrency> Concurrency { get; set; } = new();
    }

    /// <summary>One instance: its name (chosen with a command-line parameter), its ini file and a description.</summary>
    public class IniFile
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// How many instances of a program run at once. ProgramName is a program's name, "Programs", "Services" or "*".
    /// </summary>
    public class Concurrency
    {
        public string ProgramName { get; set; }
        public int MaxConcurrency { get; set; }
    }

    /// <summary>One run of an instance: the class created with the ini file (and ClassArguments), whose Run method is called.</summary>
    public class RunIniFiles
    {
        public Type Class { get; set; }
        public IniFile IniFile { get; set; }
        public IEnumerable<object> ClassArguments { get; set; }
        public bool? KeepServiceRunning { get; set; }
        public CancellationToken? StoppingToken { get; set; }
        public IEnumerable<object> RunArguments { get; set; }
    }
}
