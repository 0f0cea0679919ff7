using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace EnterpriseApplications.Tests
{
    // The setup check of 003 (.NET Framework 4.8) run as a setup runs it: the example program under Mono in a
    // virtual X display (xvfb-run), against the example's copy of the releases index served on 127.0.0.1, with the
    // hosting bundle entry in a Mono registry of the test's own (MONO_REGISTRY_PATH).
    public class SetupCheckTests : IDisposable
    {
        private static readonly string exampleDir = Path.Combine(AppContext.BaseDirectory, "SetupCheck");
        private readonly string registry = Directory.CreateTempSubdirectory("registry").FullName;
        private readonly HttpListener index = new HttpListener();
        private readonly string indexUrl;

        public SetupCheckTests()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            indexUrl = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
            free.Stop();
            index.Prefixes.Add(indexUrl);
            index.Start();
            _ = Task.Run(async () =>
            {
                while (index.IsListening)
                {
                    var context = await index.GetContextAsync();
                    byte[] body = File.ReadAllBytes(Path.Combine(exampleDir, "releases-index.json"));
                    context.Response.OutputStream.Write(body);
                    context.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            index.Close();
            Directory.Delete(registry, true);
        }

        // Runs the check for channel 8.0 with the given bundles installed; the example closes the window after 2 s.
        private (int ExitCode, string Output) RunCheck(params string[] installedVersions)
        {
            for (int i = 0; i < installedVersions.Length; i++)
            {
                string key = Path.Combine(registry, "LocalMachine", "software", "microsoft", "windows", "currentversion", "uninstall", "hostingbundle" + i);
                Directory.CreateDirectory(key);
                File.WriteAllText(Path.Combine(key, "values.xml"), $"""
                    <values>
                    <value name="DisplayName" type="string">Microsoft .NET {installedVersions[i]} - Windows Server Hosting</value>
                    <value name="DisplayVersion" type="string">{installedVersions[i]}</value>
                    </values>
                    """);
            }
            var start = new ProcessStartInfo("xvfb-run", ["-a", "mono", Path.Combine(exampleDir, "SetupCheckExample.exe"), "Guardian Web", "8.0", "2"])
            {
                RedirectStandardOutput = true,
            };
            start.Environment["MONO_REGISTRY_PATH"] = registry;
            start.Environment["RELEASES_INDEX_URL"] = indexUrl + "releases-index.json";
            using var process = Process.Start(start)!;
            string output = process.StandardOutput.ReadToEndAsync().WaitAsync(TimeSpan.FromSeconds(60)).Result;
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        [Fact]
        public void NewestBundleInstalledPassesWithoutWindow()
        {
            var (exitCode, output) = RunCheck("8.0.22");
            Assert.Equal(0, exitCode);
            Assert.DoesNotContain("Window closed", output);
        }

        [Fact]
        public void AnOlderPatchBesideTheNewestPasses()
        {
            // Both orders, as the registry lists its keys in an order of its own.
            Assert.Equal(0, RunCheck("8.0.4", "8.0.22").ExitCode);
            Assert.Equal(0, RunCheck("8.0.22", "8.0.4").ExitCode);
        }

        [Fact]
        public void OlderBundleShowsTheDownloadWindowAndStopsTheSetup()
        {
            var (exitCode, output) = RunCheck("8.0.4");
            Assert.Equal(1, exitCode);
            Assert.Contains("Window closed: Missing ASP.NET Core x Runtime (v8.0.22) - Windows Hosting Bundle", output);
            Assert.Contains("Setup stopped: Update/Missing ASP.NET Core x Runtime (v8.0.22)", output);
        }
    }
}
