// Stand-in for the Windows Event Log (System.Diagnostics.EventLog), used where that host is missing (Linux, macOS).
// Event sources and entries are kept in plain text files in the folder named by the environment variable
// EVENTLOG_DIR (default: <temp>/EventLog): "sources" maps each registered source to its log, and each log gets
// "<log>.log" with one line per entry: time, log, source, entry type, event id and message, tab-separated,
// with backslash, tab, CR and LF in the message written as \\, \t, \r and \n.
// On Windows the real package is used instead (see EventLog.props).
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.Diagnostics
{
    public enum EventLogEntryType
    {
        Error = 1,
        Warning = 2,
        Information = 4
    }

    public class EventLog
    {
        private static readonly object FileLock = new object();

        public string Source { get; set; } = "";

        private static string LogDirectory
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("EVENTLOG_DIR");
                return string.IsNullOrWhiteSpace(dir) ? Path.Combine(Path.GetTempPath(), "EventLog") : dir;
            }
        }

        private static string SourcesFile => Path.Combine(LogDirectory, "sources");

        private static string LogOf(string source)
        {
            lock (FileLock)
            {
                if (!File.Exists(SourcesFile))
                {
                    return null;
                }
                return File.ReadAllLines(SourcesFile)
                    .Select(line => line.Split('\t'))
                    .Where(parts => parts.Length == 2 && string.Equals(parts[0], source, StringComparison.OrdinalIgnoreCase))
                    .Select(parts => parts[1])
                    .FirstOrDefault();
            }
        }

        public static bool SourceExists(string source)
        {
            return LogOf(source) != null;
        }

        public static void CreateEventSource(string source, string logName)
        {
            if (string.IsNullOrEmpty(source))
            {
                throw new ArgumentException("Invalid event source name.", nameof(source));
            }
            if (SourceExists(source))
            {
                throw new ArgumentException($"Source {source} already exists on the local computer.");
            }
            lock (FileLock)
            {
                Directory.CreateDirectory(LogDirectory);
                File.AppendAllText(SourcesFile, source + "\t" + (string.IsNullOrEmpty(logName) ? "Application" : logName) + "\n");
            }
        }

        public void WriteEntry(string message, EventLogEntryType type)
        {
            if (string.IsNullOrEmpty(Source))
            {
                throw new InvalidOperationException("Source property was not set before writing to the event log.");
            }
            string log = LogOf(Source);
            if (log == null)
            {
                CreateEventSource(Source, "Application");
                log = "Application";
            }
            string text = (message ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
            string line = string.Join("\t", DateTimeOffset.Now.ToString("o", CultureInfo.InvariantCulture), log, Source, type, 0, text);
            lock (FileLock)
            {
                Directory.CreateDirectory(LogDirectory);
                File.AppendAllText(Path.Combine(LogDirectory, log + ".log"), line + "\n");
            }
        }
    }
}
