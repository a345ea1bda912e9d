using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Securepoint Antivirus Pro on this device, as Windows lists its installed programs.
    /// </summary>
    public class SecurePointAntivirusProController
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string UninstallKey32 = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Hands the callback what the device reports about the program: its name and version, or
        /// that it is not installed.
        /// </summary>
        public void CheckIsApplicationInstalled(Func<string, Task> resultReady)
        {
            var installed = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? FindInstalled() : null;

            _ = resultReady(installed == null
                ? "Securepoint Antivirus Pro is not installed."
                : "Securepoint Antivirus Pro is installed: " + installed);
        }

        private static string FindInstalled()
        {
            foreach (var keyPath in new[] { UninstallKey, UninstallKey32 })
            {
                using var uninstall = Registry.LocalMachine.OpenSubKey(keyPath, false);
                if (uninstall == null)
                    continue;

                foreach (var name in uninstall.GetSubKeyNames())
                {
                    using var program = uninstall.OpenSubKey(name, false);
                    var displayName = program?.GetValue("DisplayName") as string;
                    if (displayName != null && displayName.Contains("Securepoint Antivirus", StringComparison.OrdinalIgnoreCase))
                        return $"{displayName} {program.GetValue("DisplayVersion")}".Trim();
                }
            }

            return null;
        }
    }
}
