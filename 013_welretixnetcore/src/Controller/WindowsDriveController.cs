/*
 * Runs Windows maintenance command-line tools as hidden child processes and turns each run into a
 * boolean or string result: cleanmgr for disk cleanup, defrag for optimisation of one drive or all
 * drives, and manage-bde for reading, switching off and switching on BitLocker. Each method
 * creates, starts, waits on and disposes its own Process, so calls share no state with one
 * another. Exceptions raised while a tool is started or awaited are caught and written to
 * GlobalData.logger, so callers get false or an empty string instead. StartActivateBitLocker
 * chains three enabling calls in a fixed order: encryption on, recovery-password protector added,
 * then resume.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller
{
    public class WindowsDriveController
    {
        /// <summary>
        /// Runs cleanmgr on the drive with /verylowdisk and a /sagerun switch that gets ":" plus
        /// sageSet appended when sageSet is not blank. For example, driveLetter "C:" with sageSet
        /// "5" gives /d C: /verylowdisk /sagerun:5, and sageSet null gives a bare /sagerun. Returns
        /// true once the tool has ended or been killed, without reading its exit code, and false
        /// only when starting or waiting throws.
        /// </summary>
        public static bool CleanDrive(string driveLetter, string sageSet = null)
        {
            string strCmdText;
            string strInputParameter;

            // This text is built only for the log line below. The process receives the same values
            // through ArgumentList, which quotes each element, so a value containing spaces still
            // arrives as a single argument.
            strInputParameter = $"/d {driveLetter} /verylowdisk {((!string.IsNullOrWhiteSpace(sageSet)) ? ($"/sagerun:{sageSet}") : "/sagerun")}";
            strCmdText = $"{strInputParameter}";

            GlobalData.logger.LogInformation("CleanDrive " + strCmdText);

            try
            {
                using (Process theProcess = new Process())
                {
                    theProcess.StartInfo = new ProcessStartInfo
                    {
                        FileName = $"cleanmgr.exe",
                        ArgumentList = { "/d", driveLetter, "/verylowdisk", (!string.IsNullOrWhiteSpace(sageSet)) ? ($"/sagerun:{sageSet}") : "/sagerun" },
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };
                    theProcess.Start();
                    // The wait is capped at 10 minutes, which is 600000 ms. WaitForExit returns
                    // false on timeout, and the HasExited check below then kills the tool, so the
                    // caller is never blocked longer than that.
                    theProcess.WaitForExit((int)TimeSpan.FromMinutes(10).TotalMilliseconds);
                    if (!theProcess.HasExited)
                    {
                        theProcess.Kill();
                    }
                    theProcess.Close();
                    return true;
                }
            }
            catch (Exception ep)
            {
                GlobalData.logger.LogError($"CleanDrive {driveLetter} > {ep}");
            }
            return false;
        }
        /// <summary>
        /// Runs defrag with /o on the given drive and returns true only for exit code 0. There is
        /// no timeout, so the call blocks for as long as the optimisation takes.
        /// </summary>
        public static bool DefragOrOptimzeDrive(string driveLetter)
        {
            using (Process p = new Process())
            {

                p.StartInfo = new ProcessStartInfo()
                {
                    FileName = $"defrag.exe",
                    ArgumentList = { driveLetter, "/o" },
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                try
                {
                    p.Start();

                    string output = string.Empty;

                    // Output is redirected, so it is read to the end before WaitForExit. If the
                    // pipe buffer filled unread, defrag would stall on writing and the wait would
                    // never return.
                    while (!p.StandardOutput.EndOfStream)
                    {
                        string line = p.StandardOutput.ReadLine().ToLower();
                        output = output + line + " ";
                    }

                    p.WaitForExit();

                    int intReturn = p.ExitCode;
                    p.Close();
                    return intReturn == 0;
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError($"DefragOrOptimzeDrive {driveLetter} > {ex}");
                    p.Close();
                }
                return false;
            }
        }
        /// <summary>
        /// Follows the same flow as DefragOrOptimzeDrive, but /c targets every volume instead of a
        /// single drive letter.
        /// </summary>
        public static bool DefragOrOptimzeAllDrives()
        {
            using (Process p = new Process())
            {

                p.StartInfo = new ProcessStartInfo()
                {
                    FileName = $"defrag.exe",
                    Arguments = $"/c /o",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                try
                {
                    p.Start();

                    string output = string.Empty;

                    while (!p.StandardOutput.EndOfStream)
                    {
                        string line = p.StandardOutput.ReadLine().ToLower();
                        output = output + line + " ";
                    }

                    p.WaitForExit();

                    int intReturn = p.ExitCode;
                    p.Close();
                    return intReturn == 0;
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError($"DefragOrOptimzeAllDrive > {ex}");
                    p.Close();
                }
                return false;
            }
        }
        /// <summary>
        /// Asks manage-bde to list the drive's key protectors and returns the first output line
        /// that holds a numerical recovery password, lowered and trimmed. It returns an empty
        /// string when no such line appears or when starting or reading throws.
        /// </summary>
        public static string CheckForBitLocker(string driveName)
        {
            GlobalData.logger.LogInformation("BitLocker DriveName: " + driveName);
            using (Process p = new Process())
            {
                p.StartInfo = new ProcessStartInfo()
                {
                    FileName = $"manage-bde",
                    ArgumentList = { "-protectors", "-get", driveName },
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                try
                {
                    p.Start();

                    while (!p.StandardOutput.EndOfStream)
                    {
                        string line = p.StandardOutput.ReadLine().ToLower().Trim();
                        // The pattern matches eight six-digit groups joined by hyphens, such as
                        // 111111-222222-333333-444444-555555-666666-777777-888888. A match returns
                        // the whole trimmed line, not only the matched part.
                        System.Text.RegularExpressions.Regex _regex = new System.Text.RegularExpressions.Regex(@"(?:\d{6}-){7}\d{6}");

                        if (_regex.IsMatch(line))
                        {
                            // Returning here leaves the remaining output unread. The using block
                            // then disposes the process without waiting for it to exit.
                            return line;
                        }
                    }

                    p.WaitForExit();

                    int intReturn = p.ExitCode;
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError($"CheckForBitLocker > {ex}");
                }
                p.Close();
                return string.Empty;
            }
        }
        /// <summary>
        /// Turns BitLocker off for the drive, which starts decryption, and returns true only for
        /// exit code 0.
        /// </summary>
        public static async Task<bool> DeactivateBitLocker(string driveName)
        {
            GlobalData.logger.LogInformation($"Deactivate BitLocker DriveName: {driveName}");
            // Backslashes are stripped so a root path such as "C:\" becomes the volume form "C:".
            // A null driveName throws here, before the try block, so the caller sees the
            // exception.
            driveName = driveName.Replace("\\", "");

            using (Process p = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = $"manage-bde",
                    ArgumentList = { "-off", driveName },
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            })
            {
                try
                {
                    p.Start();

                    await p.WaitForExitAsync();

                    int intReturn = p.ExitCode;

                    if (intReturn == 0)
                    {
                        p.Close();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError($"DeactivateBitLocker > {ex}");
                }
                p.Close();
                return false;
            }
        }
        /// <summary>
        /// Awaits the three steps one after another and runs each of them even when an earlier step
        /// failed. The result ignores the resume step: activate true, addprotector true and resume
        /// false still returns true.
        /// </summary>
        public static async Task<bool> StartActivateBitLocker(string driveName)
        {
            bool activate = false;
            bool addprotector = false;
            bool resume = false;

            activate = await ActivateBitLocker(driveName);
            addprotector = await ActivateProtectorsForBitLocker(driveName);
            resume = await ResumeBitLocker(driveName);

            GlobalData.logger.LogInformation($"StartActivateBitLocker activate:{activate} addprotector:{addprotector} resume:{resume}");

            return activate && addprotector;
        }

        /// <summary>
        /// Starts BitLocker encryption with manage-bde -on. Both output streams are written to the
        /// info log, and true is returned only for exit code 0.
        /// </summary>
        public static async Task<bool> ActivateBitLocker(string driveName)
        {
            GlobalData.logger.LogInformation($"Activate BitLocker DriveName: {driveName}");
            driveName = driveName.Replace("\\", "");

            using (Process p = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = $"manage-bde",
                    ArgumentList = { "-on", driveName },
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            })
            {
                try
                {
                    p.Start();

                    await p.WaitForExitAsync();

                    // The streams are read only after the process has exited, so each ReadToEnd
                    // returns the complete captured text at once.
                    string output = p.StandardOutput.ReadToEnd();
                    string errorOutput = p.StandardError.ReadToEnd();

                    int intReturn = p.ExitCode;

                    GlobalData.logger.LogInformation($"Activate Bitlocker: {output} {errorOutput}");

                    if (intReturn == 0)
                    {
                        p.Close();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError($"ActivateBitLocker > {ex}");
                }
                p.Close();
                return false;
            }
        }
        /// <summary>
        /// Adds a recovery-password protector with -rp and no value, so manage-bde generates the
        /// password itself. The tool's full output, including anything it prints about the new
        /// protector, goes to the info log.
        /// </summary>
        public static async Task<bool> ActivateProtectorsForBitLocker(string driveName)
        {
            GlobalData.logger.LogInformation($"ActivateProtectorsForBitLocker BitLocker DriveName: {driveName}");
            driveName = driveName.Replace("\\", "");

            using (Process p = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = $"manage-bde",
                    ArgumentList = { "-protectors", "-add", driveName, "-rp" },
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            })
            {
                try
                {
                    p.Start();

                    await p.WaitForExitAsync();

                    string output = p.StandardOutput.ReadToEnd();
                    string errorOutput = p.StandardError.ReadToEnd();

                    int intReturn = p.ExitCode;

                    GlobalData.logger.LogInformation($"ActivateProtectorsForBitLocker: {output} {errorOutput}");

                    if (intReturn == 0)
                    {
                        p.Close();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError($"ActivateProtectorsForBitLocker > {ex}");
                }
                p.Close();
                return false;
            }
        }
        /// <summary>
        /// Resumes BitLocker protection for the drive. StartActivateBitLocker calls this last, logs
        /// its result and leaves it out of its own return value.
        /// </summary>
        public static async Task<bool> ResumeBitLocker(string driveName)
        {
            GlobalData.logger.LogInformation($"ResumeBitLocker DriveName: {driveName}");
            driveName = driveName.Replace("\\", "");

            using (Process p = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = $"manage-bde",
                    ArgumentList = { "-resume", driveName },
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            })
            {
                try
                {
                    p.Start();

                    await p.WaitForExitAsync();

                    string output = p.StandardOutput.ReadToEnd();
                    string errorOutput = p.StandardError.ReadToEnd();

                    int intReturn = p.ExitCode;

                    GlobalData.logger.LogInformation($"ResumeBitLocker: {output} {errorOutput}");

                    if (intReturn == 0)
                    {
                        p.Close();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError($"ResumeBitLocker > {ex}");
                }
                p.Close();
                return false;
            }
        }
    }
}
