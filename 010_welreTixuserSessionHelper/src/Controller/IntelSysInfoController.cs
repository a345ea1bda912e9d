/*
 * Runs a sysinfo executable at a fixed path with the -ni argument and stores its combined output
 * in usersessionlogSysInfo.txt in the ServiceSecurity folder. GetReportJson only supplies the
 * path, and GetIntelSysInfo does the run and the logging.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace welreTix.userSessionHelper.Controller
{
    public class IntelSysInfoController
    {
        public static void GetReportJson()
        {
            string filePath = "C:\\LogTool\\sysinfo.exe";
            GetIntelSysInfo(filePath);


        }



        /// <summary>
        /// Collects stdout and then stderr, each followed by a blank line, or the exception text if
        /// the process cannot start. It writes all of it to the log file, replacing earlier
        /// content. It returns true even when the run failed; only a failure to write the log file
        /// escapes as an exception.
        /// </summary>
        public static bool GetIntelSysInfo(string path)
        {
            string outputText = string.Empty;

            try
            {

                ProcessStartInfo procStartInfo = new ProcessStartInfo
                {
                    FileName = path,
                    Arguments = $"-ni",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                Process process = new Process
                {
                    StartInfo = procStartInfo
                };


                using (process)
                {
                    process.Start();

                    string output = process.StandardOutput.ReadToEnd();
                    string error = process.StandardError.ReadToEnd();

                    // Debug-Ausgaben:
                    outputText += output + "\n\n";
                    outputText += error + "\n\n";
                    process.WaitForExit();
}
            }
            catch (System.Exception ex)
            {

                // A missing executable at the given path ends up here, so its exception text
                // becomes the log content.
                outputText += ex + "\n";
            }
            string ssLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity", @"usersessionlogSysInfo.txt");
            File.WriteAllText(ssLogPath, outputText);


            return true;
        }
    }
}
