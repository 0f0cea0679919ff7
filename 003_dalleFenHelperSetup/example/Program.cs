// Example: the check a setup runs before it installs the web site. It passes (exit code 0) when the newest
// ASP.NET Core Hosting Bundle of the channel is installed; otherwise the check shows its window and the setup
// stops (exit code 1).
// Usage: SetupCheckExample.exe [product name] [channel, e.g. 8.0] [seconds after which an open window is closed]
// The environment variable RELEASES_INDEX_URL points the check at another copy of the releases index.
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace dalleFen.Helper.Setup.Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string productName = args.Length > 0 ? args[0] : "Guardian Web";
            string version = args.Length > 1 ? args[1] : "8.0";

            // For unattended runs: close the window after the given seconds, as a user pressing OK would.
            System.Threading.Timer closer = args.Length > 2 ? new System.Threading.Timer(_ => CloseWindows(), null, int.Parse(args[2]) * 1000, 1000) : null;
            try
            {
                SetupHelper.CheckForNewestWindowsServerHostingRelease(productName, version).GetAwaiter().GetResult();
                Console.WriteLine($"The newest ASP.NET Core {version} Hosting Bundle is installed.");
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Setup stopped: {ex.Message}");
                return 1;
            }
            finally
            {
                closer?.Dispose();
            }
        }

        private static void CloseWindows()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                Console.WriteLine($"Window closed: {form.Text}");
                form.BeginInvoke(new Action(form.Close));
            }
        }
    }
}
