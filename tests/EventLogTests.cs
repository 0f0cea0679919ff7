/*
 * Creates the log file under a directory that does not exist, then expects one Error entry from
 * source "UMS " plus ScriptName in the Application log and UseLogFile switched off.
 */
using Xunit;

namespace EnterpriseApplications.Tests
{
    public class EventLogTests
    {
        [Fact]
        public void LogFileThatCannotBeCreatedIsReportedInTheEventLog()
        {
            // A fresh GUID makes the directory name unique and never created, so creating the file
            // fails. The string ends with the separator character.
            string missing = Path.Combine(Path.GetTempPath(), "missing-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            var um = new UserManagement.UserManagement { Path = missing };

            um.CreateLogFile();

            // The Event Log stand-in (stubs/EventLog) keeps one tab-separated line per entry: time, log, source, type, id, message.
            string dir = Environment.GetEnvironmentVariable("EVENTLOG_DIR") ?? Path.Combine(Path.GetTempPath(), "EventLog");
            // Single fails on zero or several lines whose message names this run's directory, so
            // entries from earlier runs cannot match.
            string[] entry = File.ReadAllLines(Path.Combine(dir, "Application.log")).Select(l => l.Split('\t')).Single(f => f[5].Contains(missing));
            Assert.Equal("UMS " + um.ScriptName, entry[2]);
            Assert.Equal("Error", entry[3]);
            Assert.StartsWith("(CreateLogFile) " + um.ScriptName + " Error", entry[5]);
            Assert.False(um.UseLogFile);
        }
    }
}
