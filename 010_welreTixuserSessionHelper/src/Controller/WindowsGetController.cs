/*
 * Installs a package through winget by name and accepts package agreements up front, so the
 * install does not stop at that prompt.
 */
using System;
using System.Diagnostics;

namespace welreTix.userSessionHelper.Controller
{
    public static class WindowsGetController
    {
        public static void InstallSoftwareByName(string softwareName)
        {
            // Double quotes are stripped so the name stays inside the quoted argument, and null
            // becomes an empty name. Example: My "App" becomes install "My App".
            string safeSoftwareName = (softwareName ?? string.Empty).Replace("\"", string.Empty);
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo
            {
                FileName = "winget",
                Arguments = "install \"" + safeSoftwareName + "\" --accept-package-agreements",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (process)
            {
                process.Start();
                string output = string.Empty;
                // Output is read to the end so winget is not stalled by a full pipe. The
                // lowercased text and exit code are kept only in locals.
                while (!process.StandardOutput.EndOfStream)
                {
                    string line = process.StandardOutput.ReadLine().ToLower();

                    output = output + line + "\n";

                }
                process.WaitForExit();

                int exitCode = process.ExitCode;
                process.Close();
            }
        }
    }
}
