/*
 * Decides whether a Windows 10 machine meets the Windows 11 hardware requirements, using an
 * external checker executable from the agent tools folder. DoWindows11UpgradeCheck first confirms
 * the OS through WMI. It then deletes any old result file, runs the checker silently so it writes
 * a CSV to GlobalData.PATH_AGENT_W11CHECKRESULT, and hands off to GetWindows11CheckResult. That
 * method parses the CSV into a Windows11UpdateCheck, stores it in
 * GlobalData.Windows11UpgradeCheckData, and sets GlobalData.Windows11UpgradeCheck when all
 * requirement columns pass. Results are shared only through those GlobalData fields.
 */
using welreTix.netcore.Data;
using welreTix.netcore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Management;

namespace welreTix.netcore.Controller
{
    public class Windows11CheckController
    {
        private readonly ILogger<object> _logger;

        public Windows11CheckController(ILogger<object> logger)
        {
            _logger = logger;
        }
        /// <summary>
        /// Returns true only when the OS caption contains "Windows 10", the checker exists, it
        /// exits with 0 or 1, and the result file can then be found; every other path returns
        /// false.
        /// </summary>
        public bool DoWindows11UpgradeCheck()
        {
            if (!IsWindows10())
            {
                return false;
            }
            string driverTHCUpdateCheckProcess = Path.Combine(GlobalData.PATH_AGENT_TOOLS, "whynotwin11.exe");
            if (File.Exists(driverTHCUpdateCheckProcess))
            {
                // Removing the previous CSV first means GetWindows11CheckResult cannot read a
                // stale file if this run fails to write one.
                if (File.Exists(GlobalData.PATH_AGENT_W11CHECKRESULT))
                {
                    File.Delete(GlobalData.PATH_AGENT_W11CHECKRESULT);
                }

                using Process processDriverTHCUpdateCheck = new Process();
                // Standard output is not redirected, so there is no pipe to drain and WaitForExit
                // cannot block on a full buffer.
                processDriverTHCUpdateCheck.StartInfo = new ProcessStartInfo
                {
                    FileName = driverTHCUpdateCheckProcess,
                    Arguments = $"/export CSV \"{GlobalData.PATH_AGENT_W11CHECKRESULT}\" /silent",
                    UseShellExecute = false,
                    RedirectStandardOutput = false,
                    CreateNoWindow = true
                };
                try
                {
                    processDriverTHCUpdateCheck.Start();
                    // WaitForExit has no timeout, so this call blocks until the checker ends;
                    // ExitCode is read before Close because it is not available after the handle
                    // is released.
                    processDriverTHCUpdateCheck.WaitForExit();
                    int exitCode = processDriverTHCUpdateCheck.ExitCode;
                    processDriverTHCUpdateCheck.Close();
                    _logger.LogInformation("DoWindows11UpgradeCheck exCode: " + exitCode.ToString());
                    // Exit codes 0 and 1 both go on to read the CSV; for example 2 returns false
                    // without reading the file.
                    if (exitCode > 1)
                    {
                        return false;
                    }
                    else
                    {
                        return GetWindows11CheckResult();
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("DoWindows11UpgradeCheck: " + ex?.ToString());
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true whenever the result file exists, even if a row failed to parse and was only
        /// logged. The compatibility verdict itself is left in GlobalData.Windows11UpgradeCheck,
        /// not in this return value.
        /// </summary>
        public bool GetWindows11CheckResult()
        {
            if (File.Exists(GlobalData.PATH_AGENT_W11CHECKRESULT))
            {
                try
                {
                    bool firstLine = true;
                    using (StreamReader reader = new StreamReader(GlobalData.PATH_AGENT_W11CHECKRESULT))
                    {
                        string? line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            _logger.LogInformation("UPDATECHECKRESULTLINE: " + line);
                            // The first line is the CSV header and is only logged.
                            if (firstLine)
                            {
                                firstLine = false;
                            }
                            else
                            {
                                // A plain comma split with no quote handling: column 0 is the host
                                // name and columns 1 to 11 must each parse as "True" or "False".
                                // Fewer columns or another value throws, and the catch below ends
                                // the read.
                                string[] splittedResultLine = line.Split(',');
                                Windows11UpdateCheck windows11UpdateCheck = new Windows11UpdateCheck
                                {
                                    Hostname = splittedResultLine[0],
                                    Architecture = bool.Parse(splittedResultLine[1]),
                                    BootMethod = bool.Parse(splittedResultLine[2]),
                                    CpuCompatibility = bool.Parse(splittedResultLine[3]),
                                    CpuCoreCount = bool.Parse(splittedResultLine[4]),
                                    CpuFrequency = bool.Parse(splittedResultLine[5]),
                                    DirectX_WDDM2 = bool.Parse(splittedResultLine[6]),
                                    DiskPartitionType = bool.Parse(splittedResultLine[7]),
                                    RamInstalled = bool.Parse(splittedResultLine[8]),
                                    SecureBoot = bool.Parse(splittedResultLine[9]),
                                    StorageAvailable = bool.Parse(splittedResultLine[10]),
                                    TpmVersion = bool.Parse(splittedResultLine[11])
                                };
                                // Each data row overwrites the stored result, so with several rows
                                // the last one wins.
                                GlobalData.Windows11UpgradeCheckData = windows11UpdateCheck;
                                // All eleven checks must be true; for example a single false
                                // TpmVersion leaves the flag unassigned here.
                                if (windows11UpdateCheck.Architecture
                                    && windows11UpdateCheck.BootMethod
                                    && windows11UpdateCheck.CpuCompatibility
                                    && windows11UpdateCheck.CpuCoreCount
                                    && windows11UpdateCheck.CpuFrequency
                                    && windows11UpdateCheck.DirectX_WDDM2
                                    && windows11UpdateCheck.DiskPartitionType
                                    &&  windows11UpdateCheck.RamInstalled
                                    && windows11UpdateCheck.SecureBoot
                                    && windows11UpdateCheck.StorageAvailable
                                    && windows11UpdateCheck.TpmVersion
                                    )
                                {
                                    GlobalData.Windows11UpgradeCheck = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetWindows11CheckResult: " +ex.Message);
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads Caption from the first Win32_OperatingSystem instance, using "Unknown" if there is
        /// none. The substring test accepts captions such as "Microsoft Windows 10 Pro", and any
        /// WMI exception yields false.
        /// </summary>
        private bool IsWindows10()
        {
            try
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"SELECT Caption, Version FROM Win32_OperatingSystem");
                string osCaption = searcher.Get()
                .OfType<ManagementObject>()
                .FirstOrDefault()?
                .GetPropertyValue("Caption")
                .ToString() ?? "Unknown";
                _logger.LogInformation("IsWindows10 string: " + osCaption);
                if (osCaption.Contains("Windows 10"))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("IsWindows10: " + ex.ToString());
            }
            return false;
        }
    }
}
