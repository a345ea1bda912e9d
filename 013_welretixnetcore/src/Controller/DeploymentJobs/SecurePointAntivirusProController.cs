using System.Diagnostics;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Securepoint Antivirus Pro on this device: runs its command-line scan and hands the scan
    /// report to the callback ("VIRUS FOUND!" marks a find).
    /// </summary>
    public class SecurePointAntivirusProController
    {
        private static readonly string[] ScannerPaths =
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Securepoint", "Securepoint Antivirus Pro", "scancl.exe"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Securepoint", "Securepoint Antivirus Pro", "scancl.exe")
        };

        public void CheckIsApplicationInstalled(Func<string, Task> scanCompleted)
        {
            var scanner = ScannerPaths.FirstOrDefault(File.Exists);
            if (scanner == null)
            {
                _ = scanCompleted("Securepoint Antivirus Pro is not installed.");
                return;
            }

            _ = Task.Run(async () =>
            {
                string report;
                try
                {
                    var startInfo = new ProcessStartInfo(scanner) { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
                    startInfo.ArgumentList.Add("--allhard");
                    using var process = Process.Start(startInfo);
                    report = await process.StandardOutput.ReadToEndAsync();
                    await process.WaitForExitAsync();
                    // The scanner ends with 1 when it found something.
                    if (process.ExitCode == 1 && !report.Contains("VIRUS FOUND!"))
                        report = "VIRUS FOUND!" + Environment.NewLine + report;
                }
                catch (Exception ex)
                {
                    report = "Securepoint scan failed: " + ex.Message;
                }

                await scanCompleted(report);
            });
        }
    }
}
