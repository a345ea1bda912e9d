using System.Diagnostics;

namespace welreTix.netcore.Controller.ChocoManagementController
{
    /// <summary>
    /// The device's automatic Chocolatey upgrade (choco upgrade all).
    /// </summary>
    public class ChocoManagementController
    {
        /// <summary>
        /// Upgrades every package choco installed; false when choco cannot be run or fails.
        /// </summary>
        public async Task<bool> UpgradeAllAsync()
        {
            var startInfo = new ProcessStartInfo("choco")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            foreach (var argument in new[] { "upgrade", "all", "-y", "--no-progress" })
            {
                startInfo.ArgumentList.Add(argument);
            }
            try
            {
                using var process = Process.Start(startInfo);
                var error = process!.StandardError.ReadToEndAsync();
                await process.StandardOutput.ReadToEndAsync();
                await process.WaitForExitAsync();
                GlobalData.logger?.Info($"choco upgrade all: {process.ExitCode} {await error}");
                return process.ExitCode == 0;
            }
            catch (Exception ex)
            {
                GlobalData.logger?.Error("choco upgrade all: " + ex.Message);
                return false;
            }
        }
    }
}
