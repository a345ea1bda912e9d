/*
 * Installs a package by name through the winget command line. It runs winget without a window,
 * logs the lowercased standard output, and waits for the process to exit.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Controller
{
    public class WindowsGetController
    {
        private readonly ILogger<object> _logger;

        public WindowsGetController(ILogger<object> logger)
        {
            _logger = logger;
        }

        public bool InstallSoftwareByName(string softwareName)
        {

            using Process processWinget = new Process();
            processWinget.StartInfo = new ProcessStartInfo
            {
                FileName = "winget",
                ArgumentList = { "install", softwareName ?? string.Empty, "--accept-package-agreements" },
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            _logger.LogInformation($"winget install: " + softwareName);
            try
            {
                processWinget.Start();
                string outputString = string.Empty;
                // Output is read to the end before WaitForExit, so a full stdout pipe cannot stall
                // winget.
                while (!processWinget.StandardOutput.EndOfStream)
                {
                    string toAdd = processWinget.StandardOutput.ReadLine().ToLower();
                    outputString = outputString + toAdd + "\n";
                }
                _logger.LogInformation($"winget install: " + outputString);

                processWinget.WaitForExit();
                int exitCode = processWinget.ExitCode;
                processWinget.Close();
                // The exit code is read but not checked, so any run that starts and ends without
                // an exception returns true.
                return true;

            }
            catch (Exception ex)
            {
                _logger.LogError("InstallSoftwareByName: " + ex.ToString());
            }
            return false;
        }
    }
}
