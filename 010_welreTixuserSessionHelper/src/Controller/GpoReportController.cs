/*
 * Produces a Group Policy result report as XML and stores it in the ServiceSecurity folder under
 * the common application data directory. GetGpResultXml builds the target path and runs gpresult
 * through ExecuteGpResultCommand. It then judges success only by whether the file exists
 * afterwards, not by gpresult's exit code. SaveGpoReport writes caller-supplied XML to the same
 * path, so whichever of the two runs last leaves its content there. Both public methods report
 * failure as false rather than throwing.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace welreTix.userSessionHelper.Controller
{
    public static class GpoReportController
    {

        public static bool GetGpResultXml()
        {
            // Only existence is tested below, so a report left by an earlier run also counts as
            // success if gpresult fails to write a new one.
            string gpoFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity", @"gpoReport.xml");
            try
            {
                // Exceptions raised while starting or reading gpresult are caught inside
                // ExecuteGpResultCommand, so this call returns normally even when gpresult could
                // not run.
                ExecuteGpResultCommand(gpoFilePath);
                if (File.Exists(@gpoFilePath))
                {
                    return true;

                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {

            }
            return false;
        }




        /// <summary>
        /// /X writes the report as XML to filePath and /F overwrites an existing file. The path is
        /// passed unquoted, so it must contain no spaces to arrive as one argument.
        /// </summary>
        private static void ExecuteGpResultCommand(string filePath)
        {
            try
            {

                using (Process process = new Process())
                {
                    process.StartInfo.FileName = "gpresult";
                    process.StartInfo.Arguments = "/X " + filePath + " /F";
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.CreateNoWindow = false;
                    process.StartInfo.UseShellExecute = false;


                    // Both streams are read to the end before WaitForExit, so the call blocks
                    // until gpresult closes its output. Output, error text and exit code go only
                    // to the console.
                    process.Start();
                        string output = process.StandardOutput.ReadToEnd();
                        string error = process.StandardError.ReadToEnd();

                        Console.Write("GetGpoResult:");
                        Console.Write("Output " + output);
                        Console.Write("Error " + error);

                        // Warte, bis der gpresult-Prozess beendet ist
                        process.WaitForExit();
                        Console.Write("GetGpoResult: excode: " + process.ExitCode.ToString());
                        // Schließe den Prozess
                        process.Close();
                    

                }
            }
            catch (Exception ex)
            {
                // A failed start or read is logged to the console and swallowed, leaving the
                // caller to detect failure through the file check.
                Console.WriteLine("Fehler beim Ausführen von gpresult: " + ex.Message);
            }
        }

        public static bool SaveGpoReport(string gpoReportXml)
        {
            string gpoFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity", @"gpoReport.xml");
            try
            {
                // Replaces any existing report. A missing ServiceSecurity folder or an access
                // error lands in the catch and returns false.
                File.WriteAllText(gpoFilePath, gpoReportXml);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
