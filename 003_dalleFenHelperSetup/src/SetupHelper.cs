using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using dalleFen.Helper.Setup.Models;
using Newtonsoft.Json.Linq;
using Microsoft.Win32;

namespace dalleFen.Helper.Setup
{
    /// <summary>
    /// Setup-time check that the installed ASP.NET Core Windows Server Hosting bundle matches the
    /// newest patch of a requested channel. Every failure path shows a dialog and then throws, so
    /// callers treat any exception as "abort setup".
    /// </summary>
    public static class SetupHelper
    {
        private static string _ProductName;

        private const string DotNetReleaseURL = "https://dotnetcli.blob.core.windows.net/dotnet/release-metadata/releases-index.json";

        /// <summary>
        /// Check if latest .net Server Hosting (https://dotnet.microsoft.com/en-us/download/dotnet) is installed e.g. Microsoft .NET 6.0.29 - Windows Server Hosting
        /// </summary>
        /// <param name="ProductName">Application Name</param>
        /// <param name="Version">Version the application requires e.g. 8.0</param>
        /// <returns></returns>
        public static async Task CheckForNewestWindowsServerHostingRelease(string ProductName, string Version)
        {
            // Stored in a static so ShowMessageWithException can pass it on to the dialog for
            // finding the installer window; concurrent calls with different names would overwrite
            // each other.
            _ProductName = ProductName;
            var release = await GetNewestDotNetRelease(Version);
            string[] releaseSplit = release.latestrelease.Split('.');

            // Throw new Exception is data is invalid
            if (releaseSplit.Length < 3)
                ShowMessageWithException(release, $"Latest release version not found in expected format x.x.x = {release.latestrelease}");

            // Returns "" when no matching registry entry exists; "".Split('.') yields one element,
            // so a missing install falls into the length check below and reports the download
            // dialog.
            string[] windowsserveroVersionSplit = GetDotNetWindowsServerHostingVersionInstalled(Version).Split('.');

            // Throw new Exception is data is invalid
            if (windowsserveroVersionSplit.Length < 3)
                ShowMessageWithException(release);

            // Update required because release major is less than the latest major release e.g. 6 < 8
            if (Convert.ToInt32(windowsserveroVersionSplit[0]) < Convert.ToInt32(releaseSplit[0]))
                ShowMessageWithException(release);

            // Update required because release major is same as the latest major release but minor is less than the latest minor release e.g. 6 == 6 < 7
            if (Convert.ToInt32(windowsserveroVersionSplit[0]) == Convert.ToInt32(releaseSplit[0]) && Convert.ToInt32(windowsserveroVersionSplit[1]) < Convert.ToInt32(releaseSplit[1]))
                ShowMessageWithException(release);

            // Update required because release major is same as the latest major release but minor is same and patch is less than the latest patch release e.g. 6 == 6 == 6 < 8
            if (Convert.ToInt32(windowsserveroVersionSplit[0]) == Convert.ToInt32(releaseSplit[0]) && Convert.ToInt32(windowsserveroVersionSplit[1]) == Convert.ToInt32(releaseSplit[1]) && Convert.ToInt32(windowsserveroVersionSplit[2]) < Convert.ToInt32(releaseSplit[2]))
                ShowMessageWithException(release);
        }

        /// <summary>
        /// Always throws after the dialog closes, so none of the checks in
        /// CheckForNewestWindowsServerHostingRelease continue past a failed comparison. The message
        /// is prepended to the dialog text, so a non-empty message should end with a separator.
        /// </summary>
        private static void ShowMessageWithException(DotNetRelease release, string message = "")
        {
            SetupWindowHandler.ShowInformationWindow($"Missing ASP.NET Core x Runtime (v{release.latestrelease}) - Windows Hosting Bundle", message + "Download the program from the below URL", $"https://dotnet.microsoft.com/en-us/download/dotnet/thank-you/runtime-aspnetcore-{release.latestrelease}-windows-hosting-bundle-installer", 300,200, _ProductName);
            throw new Exception(string.IsNullOrWhiteSpace(message) ? $"Update/Missing ASP.NET Core x Runtime (v{release.latestrelease}) - Windows Hosting Bundle" : message);
        }

        /// <summary>
        /// Picks the channel whose version starts with the requested prefix, e.g. "8.0". The
        /// ordering removes dots before parsing, so "8.0" sorts as 80; First throws
        /// InvalidOperationException when no channel matches.
        /// </summary>
        private static async Task<DotNetRelease> GetNewestDotNetRelease(string Version)
        {
            // For Windows 7 or some older systems, TLS 1.2 might not be the default. So we need to set it explicitly, or else our Requests will fail.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls13;

            // Not disposed; each call creates a new client.
            var client = new HttpClient();

            // The environment variable RELEASES_INDEX_URL points the check at another copy of the index.
            var response = await client.GetAsync(Environment.GetEnvironmentVariable("RELEASES_INDEX_URL") ?? DotNetReleaseURL);

            var responseContent = await response.Content.ReadAsStringAsync();

            // Called after the body is read, so a failed status still throws here before the body
            // is deserialized.
            response.EnsureSuccessStatusCode();

            return JsonConvert.DeserializeObject<DotNetReleases>(responseContent).releasesindex
                                                                                .Where(x => x.channelversion != null && x.channelversion.StartsWith(Version, StringComparison.OrdinalIgnoreCase))
                                                                                .OrderByDescending(x => Convert.ToInt32(x.channelversion.Replace(".", "")))
                                                                                .First();
        }

        /// <summary>
        /// Scans uninstall entries under HKLM in both registry views and returns the newest
        /// DisplayVersion of the entries whose name contains "Microsoft .NET {Version}" and ends with
        /// " - Windows Server Hosting" (side-by-side patches each have one). Returns "" when nothing
        /// matches, or null when no matching entry has a DisplayVersion.
        /// </summary>
        private static string GetDotNetWindowsServerHostingVersionInstalled(string Version)
        {
            List<string> pathsToSearch = new List<string>{
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",            // 64-bit machines
                @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall" // 32-bit machines on 64-bit OS
            };
            string newestVersion = "";

            foreach (var path in pathsToSearch)
            {
                // Returns null when the key is absent, for example the Wow6432Node key on a 32-bit
                // OS, so that path is skipped.
                RegistryKey parentKey = Registry.LocalMachine.OpenSubKey(path);
                if (parentKey != null)
                {
                    foreach (string subKeyName in parentKey.GetSubKeyNames())
                    {
                        RegistryKey subKey = parentKey.OpenSubKey(subKeyName);
                        string displayName = subKey.GetValue("DisplayName")?.ToString();
                        if ((displayName != null) && (displayName.IndexOf($"Microsoft .NET {Version}", StringComparison.OrdinalIgnoreCase) >=0) && (displayName.EndsWith(" - Windows Server Hosting", StringComparison.OrdinalIgnoreCase)))
                        {
                            string displayVersion = subKey.GetValue("DisplayVersion")?.ToString();
                            if (string.IsNullOrEmpty(newestVersion) || (System.Version.TryParse(displayVersion, out var found) && System.Version.TryParse(newestVersion, out var newest) && found > newest))
                                newestVersion = displayVersion;
                        }
                    }
                }
            }

            return newestVersion;
        }
    }
}
