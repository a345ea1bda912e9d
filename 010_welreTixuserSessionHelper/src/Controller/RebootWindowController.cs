/*
 * Defines the ReturnInfo result type and launches a reboot helper executable, recording its
 * output. StartRebootWindow passes its argument string straight through and collects each stdout
 * line, lowercased and followed by a space. It then writes the collected text to
 * rebootWindowResult.txt in the ServiceSecurity folder.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace welreTix.userSessionHelper.Controller
{
    /// <summary>
    /// Result of a script run, serialized to XML by SaveResultInfoData. Its two public fields
    /// become the XML elements.
    /// </summary>
    public class ReturnInfo
    {
        public int ReturnCode;
        public string ReturnText;
    }

    public static class RebootWindowController
    {
        /// <summary>
        /// Always returns "SUCCESS", so the real outcome is found only in the result file. A failed
        /// start leaves that file empty and writes the exception message to usersessionlog.txt.
        /// </summary>
        public static string StartRebootWindow(string rebootArgs)
        {
            string output = string.Empty;
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo
            {
                FileName = "C:\\Program Files\\WELRETIX\\worker\\tools\\welreTix.rebootHelper.exe",
                Arguments = rebootArgs,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (process)
            {
                try
                {
                    process.Start();
                    // Reading until EndOfStream blocks until the helper closes its output. For
                    // example, the lines "OK" and "Reboot Later" become "ok reboot later ".
                    while (!process.StandardOutput.EndOfStream)
                    {
                        string line = process.StandardOutput.ReadLine().ToLower();

                        output = output + line + " ";
                        Console.WriteLine(line);
                    }
                    process.WaitForExit();

                    int exitCode = process.ExitCode;

                    process.Close();
                }
                catch (Exception ex)
                {
                    File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity", @"usersessionlog.txt"), ex.Message);

                    process.Close();
                }
            }

            File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity", @"rebootWindowResult.txt"), output);




            return "SUCCESS";
        }
    }
}
