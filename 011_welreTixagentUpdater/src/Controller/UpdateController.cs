/*
 * Keeps a locally installed agent up to date and supervises its worker service. Each update check
 * reads the installed version from the registry and compares it with the version the server
 * reports. It downloads the server's MSI when the server version is newer or when the version
 * check is bypassed, stops the desktop client, verifies the file's SHA-256 hash and signer
 * thumbprint, and runs msiexec silently. Emergency (rescue) and dev-preview requests take their
 * own paths ahead of the normal check. The download methods store the state the install step reads
 * in instance properties (serverVersionState, localPath, downloadPath and mode), so
 * serverVersionState must be set before DownloadMsiPackage runs.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using welreTix.agent_Updater.Data;
using welreTix.agent_Updater.WebAPI;
using Newtonsoft.Json;

namespace welreTix.agent_Updater.Controller
{
    /// <summary>
    /// A single instance holds the state shared by one check-and-install cycle. checkServiceCounter
    /// is static, so every instance advances and resets the same service-check schedule.
    /// </summary>
    public class UpdateController
    {
        #region Properties

        /// <summary>
        /// Guards the rescue path in CheckForUpdate. It is set before the synchronous rescue
        /// download and cleared after it, so it only blocks another check that runs while a rescue
        /// is in progress.
        /// </summary>
        private bool rescueUpdateInProgress { get; set; }

        /// <summary>
        /// Time of the last diagnostics run triggered by high worker memory; null until the first
        /// such run. CheckServices uses it to start the diagnostics tool at most once per calendar
        /// day-of-month.
        /// </summary>
        public DateTime? LastRamCheckReport { get; set; }

        /// <summary>
        /// Version record from the server. CheckForUpdate and InstallDevPreview fill it, and
        /// InstallMsiPackage reads its ValidationHash, so it must be non-null before
        /// DownloadMsiPackage or InstallMsiPackage runs.
        /// </summary>
        public AgentVersionState serverVersionState { get; set; }

        /// <summary>
        /// Full download URL of the current MSI, formed by concatenating the server's folder URL
        /// and file name; it is also logged when localPath is empty.
        /// </summary>
        private string downloadPath { get; set; }

        /// <summary>
        /// Local file the MSI is downloaded to. InstallMsiPackage and IsFileLocked both read it, so
        /// it must be set by a download method first.
        /// </summary>
        private string localPath { get; set; }

        /// <summary>
        /// Install mode read from the registry, passed to msiexec as MODE_ID and used by
        /// CheckServices to choose how the worker service is supervised.
        /// </summary>
        private AgentMode mode { get; set; }

        /// <summary>
        /// Counts CheckServices calls. Multiples of 60 trigger a start attempt and multiples of 600
        /// trigger a memory check, which then resets the count to 0.
        /// </summary>
        private static int checkServiceCounter { get; set; }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Reads the mode once at construction, so CheckServices has a mode even before the first
        /// update check refreshes it.
        /// </summary>
        public UpdateController()
        {
            mode = GetCurrentInstalledMsiMode();
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Runs one update cycle. It returns false only when the installed version or the server
        /// version state is missing, and true otherwise, including when nothing was installed. If
        /// no device id is known yet, it only loads the id, and the version check waits for the
        /// next call.
        /// </summary>
        public bool CheckForUpdate()
        {
            if (GlobalData.DeviceId != Guid.Empty)
            {
                // A missing or unreadable registry version leaves this null, which later makes the
                // method return false.
                GlobalData.InstalledAgentVersion = GetLocalVersionData().LocalVersion;

                //message from backend
                var emergencyUpdateMessage = RescueRestClient.Instance.GetEmergencyUpdateData();

                // An emergency update from the backend takes priority over the dev-preview and
                // normal version paths in the same call.
                if (emergencyUpdateMessage != null && !rescueUpdateInProgress)
                {
                    // Set before and cleared after the synchronous call, so a rescue download that
                    // throws out of the call would leave the flag set.
                    rescueUpdateInProgress = true;
                    DownloadRescueMsiPackage(emergencyUpdateMessage);
                    rescueUpdateInProgress = false;
                }
                else
                {
                    // A stored dev-preview value replaces the normal version check for this call,
                    // and the method then returns true whatever InstallDevPreview did.
                    var devPreviewTimeString = GlobalData.GetDevPreviewTimeFromLocalMachine();

                    if (devPreviewTimeString != null)
                    {
                        InstallDevPreview(devPreviewTimeString);
                        return true;
                    }
                    else
                    {
                        //check if agent-server is productiv
                        CheckIfProductiv();

                        //mode check
                        mode = GetCurrentInstalledMsiMode();

                        // Records the check time before the server call, so a failed server
                        // request still counts as a check.
                        GlobalData.LastUpdateCheck = DateTime.Now;
                        // Always requests Basic mode from the server, whatever mode was read from
                        // the registry just before.
                        serverVersionState = HardwareRestClient.Instance.GetAgentVersionState(AgentMode.Basic);

                        // Stays Same when no comparison runs; the else branch below returns before
                        // the value is used.
                        VersionTime compareResult = VersionTime.Same;
                        
                        //calculate version comparison
                        if (GlobalData.InstalledAgentVersion != null && serverVersionState != null)
                        {
                            GlobalData.logger.Info($"installed Version {GlobalData.InstalledAgentVersion}, serverVersion {serverVersionState.AgentVersion}");

                            // Version's constructor throws on a malformed server string such as
                            // "2.x". Nothing in this method catches that, so it passes to the
                            // caller.
                            var serverVersion = new Version(serverVersionState.AgentVersion);
                            compareResult = (VersionTime)GlobalData.InstalledAgentVersion.CompareTo(serverVersion);
                        }
                        else
                        {
                            return false;
                        }

                        
                        // When the productive flag and the client's base URL match one of two
                        // fixed host pairings, the server package is downloaded and installed
                        // whatever the version comparison said.
                        if (IgnoreVersionCheck())
                        {
                            GlobalData.logger.Info($"Ignore VersionCompare");
                            DownloadMsiPackage();
                        }
                        else
                        {
                            GlobalData.logger.Info($"Check Updates VersionCompare: {compareResult}");

                            // Only an installed version older than the server's leads to a
                            // download. Same and Later leave the install untouched.
                            switch (compareResult)
                            {
                                case VersionTime.Same:
                                    break;

                                case VersionTime.Later:
                                    break;

                                case VersionTime.Earlier:

                                    GlobalData.logger.Info($"New Version Detected: {serverVersionState.AgentVersion}");

                                    DownloadMsiPackage();

                                    break;

                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            else
            {
                // With no device id, the update check is skipped. This only loads the id, so the
                // version check waits for the next call.
                GlobalData.GetDeviceIdFromLocalMachine();
                GlobalData.logger.Info($"DeviceID: {GlobalData.DeviceId}");
            }

            return true;
        }

        /// <summary>
        /// Handles the stored dev-preview value in one of three ways. A value containing "#" is
        /// rewritten or removed and the dev-preview package is installed. A numeric value is a
        /// Unix-seconds expiry, and once it has passed, the preview is ended and the regular
        /// package is reinstalled. Any other value is only logged. The method always returns true.
        /// </summary>
        public bool InstallDevPreview(string devPreviewTimeString)
        {
            // For example, "12345#" is stored back as "12345", and a value starting with "0" such
            // as "0#" deletes the stored entry. Both cases go on to install the dev-preview
            // package.
            if (devPreviewTimeString.Contains("#"))
            {
                if (devPreviewTimeString.StartsWith("0"))
                {
                    GlobalData.RemoveDevPreviewTimeFromLocalMachine();
                }
                else
                {
                    GlobalData.UpdateDevPreviewTimeFromLocalMachine(devPreviewTimeString.Replace("#", ""));
                }

                // The dev-preview version state replaces serverVersionState, so InstallMsiPackage
                // validates against the preview package's hash.
                serverVersionState = HardwareRestClient.Instance.GetDevPreviewVersionState();

                // devPreview: true puts the download in the DevPreview subfolder of the security
                // path.
                DownloadMsiPackage(true);
            }
            else if(long.TryParse(devPreviewTimeString, out long devPreviewTimeSeconds))
            {
                //time check
                long actualTimeSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                GlobalData.logger.Info($"InstallDevPreview: actualTimeSeconds {actualTimeSeconds}");

                // Example: a stored expiry of 1000 with a current time of 1001 counts as expired
                // and returns the device to the regular package. A future expiry changes nothing
                // and is only logged.
                if (actualTimeSeconds > devPreviewTimeSeconds)
                {
                    GlobalData.logger.Info($"DevPreview zeit abgelaufen");

                    GlobalData.RemoveDevPreviewTimeFromLocalMachine();

                    // The regular Basic version state replaces serverVersionState, so the
                    // following download and validation use the regular package.
                    serverVersionState = HardwareRestClient.Instance.GetAgentVersionState(AgentMode.Basic);

                    //start download version from valid endpoint
                    if (DownloadMsiPackage())
                    {
                        GlobalData.logger.Info($"neuste Agenet version heruntergeladen");

                        try
                        {
                            GlobalData.logger.Info($"neuste Agenet version installieren");

                            // Looks only in the root security folder, where the call above placed
                            // the regular package, and takes the first MSI with the expected name
                            // prefix.
                            var msi = FindLocalAgentMsi();

                            // The install runs only when a file was found, the server supplied a
                            // hash, the SHA-256 matches and the signer thumbprint is on the
                            // built-in list. Any failure is logged, and the method still returns
                            // true.
                            if (string.IsNullOrEmpty(msi) || string.IsNullOrWhiteSpace(serverVersionState.ValidationHash) || !ValidateMsiPackage(msi, serverVersionState.ValidationHash) || !ValidateMsiCert(msi))
                            {
                                GlobalData.logger.Error("MSI validation failed.");
                                return true;
                            }

                            // The mode is read from the registry again here rather than taken from
                            // the mode property. /quiet and /norestart keep the install silent and
                            // prevent a reboot, and /l*v writes a verbose log to msilogfile.txt in
                            // the process's working directory.
                            UpdateController.Command("msiexec", $"/i \"{msi}\" MODE_ID={((int)GetCurrentInstalledMsiMode())} /quiet /norestart /l*v \"msilogfile.txt\"");

                            GlobalData.logger.Info($"neuste Agenet version installiert=> log in msilogfile.txt");
                        }
                        catch (Exception)
                        {
                            throw;
                        }

                    }
                }
            }

            // Every branch, including the ones that did nothing, ends with this log line.
            GlobalData.logger.Info($"InstallDevPreview: {devPreviewTimeString}");

            return true;
        }

        /// <summary>
        /// Checks whether the required .NET runtime is installed, so the worker is only started
        /// when it can run.
        /// </summary>
        public bool CheckServices()
        {
            return CheckServices(new NetCoreUpdateController().IsRequiredRuntimeInstalled());
        }

        /// <summary>
        /// Supervises the worker service according to mode. Basic mode tries to start it every 60th
        /// call and, every 600th call, restarts it when its process uses too much paged memory.
        /// GodMode tries to start it on every call. Other modes do nothing. Errors are logged and
        /// the method always returns true.
        /// </summary>
        public bool CheckServices(bool runtimeAvailable)
        {
            // Counting is done in calls, not time, so the intervals depend on how often the caller
            // runs this method.
            checkServiceCounter++;

            //Basic
            if (mode == AgentMode.Basic)
            {
                // The controller is created on every call even when neither interval is due.
                // Service errors are caught per block, so a missing service only produces log
                // entries.
                var wService = new ServiceController("welreTix_worker");
                try
                {
                    //work on service
                    if (checkServiceCounter % 60 == 0)
                    {
                        // A missing runtime suppresses the start attempt. WaitForStatus throws a
                        // timeout exception after 10 seconds, and the catch below logs it.
                        if (runtimeAvailable && wService.Status != ServiceControllerStatus.Running)
                        {
                            GlobalData.logger.Info("StartService: " + wService.DisplayName);
                            var timeout = TimeSpan.FromMilliseconds(10000);
                            wService.Start();
                            wService.WaitForStatus(ServiceControllerStatus.Running, timeout);
                        }
                    }
                }
                catch (Exception ex)
                {
                    GlobalData.logger.Error("StartService: " + ex);
                }

                //check and restart service with high ram on client
                if (checkServiceCounter % 600 == 0)//every 10 minutes
                {
                    // The process list is checked by a substring match on the worker's process
                    // name, so every matching process is inspected.
                    Process[] processes = Process.GetProcesses();

                    var runningProcesses = processes.Where(x => !x.ProcessName.Contains("Idle")).ToList();
                    foreach (var process in runningProcesses)
                    {
                        try
                        {
                            // 2,000,000,000 bytes of paged memory is the limit. A process just
                            // below it is left alone, and each process above it triggers a restart
                            // of the single worker service.
                            if (process.ProcessName.Contains("welreTix.agent_WorkerService") && process.PagedMemorySize64 > 2000000000)
                            {
                                GlobalData.logger.Info($"RAM_Auslastung: {process.PagedMemorySize64}");

                                bool useMemoryRateMessage = false;
                                // The diagnostics tool runs on the first detection and then only
                                // when the stored day-of-month differs from today's. Example: a
                                // report on the 3rd blocks further runs on the 3rd, and the next
                                // detection on the 4th runs it again.
                                if (LastRamCheckReport == null)
                                {
                                    useMemoryRateMessage = true;
                                }
                                else if (LastRamCheckReport != null)
                                {
                                    if (LastRamCheckReport.Value.Day != DateTime.Now.Day)
                                    {
                                        useMemoryRateMessage = true;
                                    }
                                }

                                if (useMemoryRateMessage)
                                {
                                    // Started elevated and not awaited, so the restart below
                                    // proceeds while diagnostics run.
                                    CommandForDeployment(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\WELRETIX\diagnostics\welreTix.diagnostics.exe", "-s");
                                }

                                try
                                {
                                    // The stop and the start share one 10-second budget. Example:
                                    // if the stop takes 4,000 ms of ticks, the start gets the
                                    // remaining 6,000 ms.
                                    int millisec1 = Environment.TickCount;
                                    TimeSpan timeout = TimeSpan.FromMilliseconds(10000);

                                    // count the rest of the timeout 
                                    if (wService.Status != ServiceControllerStatus.Stopped && wService.CanStop)
                                    {
                                        wService.Stop();
                                        wService.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                                    }
                                    int millisec2 = Environment.TickCount;
                                    timeout = TimeSpan.FromMilliseconds(10000 - (millisec2 - millisec1));

                                    // Without the runtime, the worker is only stopped and stays
                                    // stopped until a later start attempt finds the runtime.
                                    if (runtimeAvailable)
                                    {
                                        wService.Start();
                                        wService.WaitForStatus(ServiceControllerStatus.Running, timeout);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    GlobalData.logger.Error($"RestartService {wService.DisplayName} {ex}");
                                }

                                // Set after each high-memory detection, including when the restart
                                // failed, so the diagnostics run stays limited to once per day.
                                LastRamCheckReport = DateTime.Now;
                            }
                        }
                        catch (Exception ex)
                        {
                            GlobalData.logger.Error("CheckProcessRAM: " + ex);
                        }
                    }
                    // Resetting here means the 600-call check starts again from zero. The 60-call
                    // check is unaffected, because 600 is a multiple of 60.
                    checkServiceCounter = 0;
                }
            }

            //god 
            if (mode == AgentMode.GodMode)
            {
                // GodMode starts the worker on every call without the 60-call spacing, with a
                // 1-second wait.
                var wService = new ServiceController("welreTix_worker");
                try
                {
                    //work on service
                    
                    if (runtimeAvailable && wService.Status != ServiceControllerStatus.Running)
                    {
                        GlobalData.logger.Info("StartService: " + wService.DisplayName);
                        var timeout = TimeSpan.FromMilliseconds(1000);
                        wService.Start();
                        wService.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    }
                    
                }
                catch (Exception ex)
                {
                    GlobalData.logger.Error("StartService: " + ex);
                }

            }
            return true;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Wraps the registry version. Productiv is always false here and is not used by
        /// CheckForUpdate, which reads only LocalVersion.
        /// </summary>
        private VersionData GetLocalVersionData()
        {
            return new VersionData()
            {
                LocalVersion = GetCurrentInstalledMsiVersion(),
                Productiv = false
            };
        }

        /// <summary>
        /// Sets GlobalData.IsProductiv from the EnvironmentGuid registry value. Of two fixed GUIDs,
        /// one sets it true and the other false. Any other non-empty value leaves it unchanged and
        /// still returns true. A missing or empty value returns false.
        /// </summary>
        private bool CheckIfProductiv()
        {
            try
            {
                // CreateSubKey opens ServiceClient or creates it when missing, which needs write
                // access to HKLM\Software. A missing Software key leads to an exception, which the
                // catch turns into false.
                var reg = Registry.LocalMachine.OpenSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree).CreateSubKey("ServiceClient", RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (reg == null)
                    return false;

                string guidFromRegistry = null;

                // The "as string" cast gives null for non-string value kinds such as DWORD, which
                // then count as empty.
                guidFromRegistry = reg.GetValue("EnvironmentGuid") as string;

                if (string.IsNullOrEmpty(guidFromRegistry))
                {
                    return false;
                }
                else
                {
                    // Exact, case-sensitive comparison, so the same GUID in lowercase matches
                    // neither branch.
                    if (guidFromRegistry == "0A361C91-4C65-4A3C-8B46-BDB783C9AFD1")
                    {
                        GlobalData.IsProductiv = true;
                    }

                    if (guidFromRegistry == "DE7D5ACD-7D64-43DB-9431-A8CACEBDD8B2")
                    {
                        GlobalData.IsProductiv = false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("CheckIfProductiv: " + ex);
                return false;
            }
        }

        private bool CheckAgentMode()
        {
            try
            {
                var reg = Registry.LocalMachine.OpenSubKey("Software", RegistryKeyPermissionCheck.ReadWriteSubTree).CreateSubKey("ServiceClient", RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (reg == null)
                    return false;

                string guidFromRegistry = null;

                guidFromRegistry = reg.GetValue("CheckGuid") as string;

                if (string.IsNullOrEmpty(guidFromRegistry))
                {
                    return false;
                }
                else
                {
                    if (guidFromRegistry == "0A361C91-4C65-4A3C-8B46-BDB783C9AFD1")
                    {
                        GlobalData.IsProductiv = true;
                    }

                    if (guidFromRegistry == "DE7D5ACD-7D64-43DB-9431-A8CACEBDD8B2")
                    {
                        GlobalData.IsProductiv = false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("CheckModeAgent: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Mirrors the -1/0/1 results of Version.CompareTo for installed versus server version.
        /// </summary>
        enum VersionTime
        {
            Earlier = -1,
            Same = 0,
            Later = 1
        }

        /// <summary>
        /// Returns true when the productive flag and the REST base URL match one of two fixed host
        /// pairings. CheckForUpdate then installs without comparing versions. A null base URL would
        /// throw at Contains.
        /// </summary>
        private bool IgnoreVersionCheck()
        {
            string baseUrl = HardwareRestClient.Instance.GetRestClientUrl();

            GlobalData.logger.Info("baseURL: " + baseUrl + "isProductiv: " + GlobalData.IsProductiv);

            return
                ((GlobalData.IsProductiv && baseUrl.Contains("agentservice.welretix.de")) ||
                (!GlobalData.IsProductiv && baseUrl.Contains("agentservice.welretix.com")));
        }

        /// <summary>
        /// Reads the installed version from the Version value under
        /// HKEY_USERS\.DEFAULT\Software\ServiceClient. It returns null when the key or value is
        /// missing or empty, and also when the value cannot be parsed or read, because the catch
        /// logs the error and returns null.
        /// </summary>
        private Version GetCurrentInstalledMsiVersion()
        {
            try
            {
                // Open the key containing the product's version
                RegistryKey userKey = Registry.Users.OpenSubKey(@".DEFAULT");
                // If .DEFAULT cannot be opened, userKey is null and this line throws into the
                // catch, which returns null.
                RegistryKey key = userKey.OpenSubKey(@"Software");

                if (key != null)
                {
                    //Reop the Subkey
                    RegistryKey productVersionKey = key.OpenSubKey("ServiceClient");

                    if (productVersionKey != null)
                    {
                        // The string cast throws for a non-string registry value, which the catch
                        // turns into null.
                        var version = (string)productVersionKey.GetValue("Version");

                        if (!string.IsNullOrEmpty(version))
                        {
                            return Version.Parse(version);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("Get Version from Registry: " + ex);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Downloads the MSI described by serverVersionState, tells the local client over TCP,
        /// stops the client processes and then calls InstallMsiPackage. It returns false when any
        /// step up to the install throws, such as a download or directory error. It returns true
        /// once the install step has run, whether or not validation or msiexec succeeded.
        /// </summary>
        public bool DownloadMsiPackage(bool devPreview = false)
        {
            try
            {
                // All files are placed under ServiceSecurity in the machine-wide application data
                // folder. Dev-preview downloads go into a DevPreview subfolder, so they do not
                // overwrite the regular package.
                string securityPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ServiceSecurity\";
                if (devPreview)
                {
                    securityPath += @"DevPreview\";
                }

                GlobalData.logger.Info($"DownloadMsiPackage securityPath {securityPath}");

                downloadPath = serverVersionState.AgentDownloadPath + serverVersionState.AgentMsiName;
                // The local file keeps the server's file name, so each new version is written next
                // to older ones instead of replacing them.
                localPath = Path.Combine(securityPath, serverVersionState.AgentMsiName);
                mode = GetCurrentInstalledMsiMode();

                // The assignment file is created when the folder is new, and also when the folder
                // exists but the file is missing. An existing file is never overwritten.
                if (!Directory.Exists(securityPath))
                {
                    Directory.CreateDirectory(securityPath);

                    File.WriteAllText(securityPath + "SC_Assignments.json", "{ \"Retailer\": \"00000000-0000-0000-0000-000000000000\", \"Customer\": \"00000000-0000-0000-0000-000000000000\"}");
                    GlobalData.logger.Info("Created UpdateAssignmentFile");
                }
                else if (!File.Exists(securityPath + "SC_Assignments.json"))
                {
                    // string retailer, string customer
                    File.WriteAllText(securityPath + "SC_Assignments.json", "{ \"Retailer\": \"00000000-0000-0000-0000-000000000000\", \"Customer\": \"00000000-0000-0000-0000-000000000000\"}");
                    GlobalData.logger.Info("Created UpdateAssignmentFile");
                }

                GlobalData.logger.Info("Start Download MSI: " + downloadPath);

                // The Uri constructor throws on a relative or malformed URL, which the catch turns
                // into false.
                Uri fileUri = new Uri(downloadPath);
                WebClient webClient = new WebClient();
                // Synchronous download that overwrites any file of the same name. A failure throws
                // before the client is notified or stopped.
                webClient.DownloadFile(fileUri, localPath);
                Thread.Sleep(1000);
                webClient.Dispose();

                //fire client update
                var data = "";//[Update Command]
                // The ClientUpdate event goes out with empty Data. A failed send is only logged
                // inside SendMessageTcp, and the method continues.
                var fireCommand = JsonConvert.SerializeObject(new TcpEventClass() { Data = data, TcpEnum = TcpEventEnum.ClientUpdate });
                // Port 10003 on the loopback address is where this code expects the client to
                // listen.
                SendMessageTcp(10003, fireCommand);

                GlobalData.logger.Info($"SendTcpMessageToClient!");

                //fire client update

                var clientProcessRunning = true;

                // Kills every process with the client's name, waits 5 seconds and then checks for
                // remaining processes under a second name before deciding whether to loop again. A
                // failed kill is logged, and the next pass tries again.
                do
                {
                    Process[] clientProcess = Process.GetProcessesByName("welreTix.client");

                    if (clientProcess.Length > 0)//null check
                    {
                        foreach (var process in clientProcess)
                        {
                            try
                            {
                                process.Kill();
                            }
                            catch (Exception ex)
                            {
                                GlobalData.logger.Error($"Kill Client: " + ex);
                            }
                        }
                    }

                    // Gives the killed processes time to exit before the check.
                    Thread.Sleep(5000);

                    // Processes are looked up here by a name that includes ".exe", unlike the kill
                    // lookup above.
                    if (Process.GetProcessesByName("welreTix.client.exe").Length == 0)
                    {
                        clientProcessRunning = false;
                    }
                    else
                    {
                        GlobalData.logger.Info($"welreTix.client still running!");
                    }
                } while (clientProcessRunning);

                //final installation
                InstallMsiPackage();
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("DownloadMsiPackage: ERROR " + ex);
                return false;
            }

            // Also reached when InstallMsiPackage skipped the install because validation failed,
            // since that method reports failure only through the log.
            return true;
        }

        private bool DownloadDevPreviewMsiPackage(AgentVersionState devPreviewState)
        {
            try
            {
                string securityPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ServiceSecurity\DevPreview\";
                if (!Directory.Exists(securityPath))
                {
                    Directory.CreateDirectory(securityPath);
                }

                downloadPath = devPreviewState.AgentDownloadPath + devPreviewState.AgentMsiName;
                localPath = Path.Combine(securityPath, devPreviewState.AgentMsiName);
                mode = GetCurrentInstalledMsiMode();

                GlobalData.logger.Info("Start Download DevPreview MSI: " + downloadPath);

                Uri fileUri = new Uri(downloadPath);
                WebClient webClient = new WebClient();
                webClient.DownloadFile(fileUri, localPath);
                Thread.Sleep(1000);
                webClient.Dispose();

                //fire client update
                var data = "";//[Update Command]
                var fireCommand = JsonConvert.SerializeObject(new TcpEventClass() { Data = data, TcpEnum = TcpEventEnum.ClientUpdate });
                SendMessageTcp(10003, fireCommand);

                GlobalData.logger.Info($"SendTcpMessageToClient!");

                //fire client update

                var clientProcessRunning = true;

                do
                {
                    Process[] clientProcess = Process.GetProcessesByName("welreTix.client");

                    if (clientProcess.Length > 0)//null check
                    {
                        foreach (var process in clientProcess)
                        {
                            try
                            {
                                process.Kill();
                            }
                            catch (Exception ex)
                            {
                                GlobalData.logger.Error($"Kill Client: " + ex);
                            }
                        }
                    }

                    Thread.Sleep(5000);

                    if (Process.GetProcessesByName("welreTix.client.exe").Length == 0)
                    {
                        clientProcessRunning = false;
                    }
                    else
                    {
                        GlobalData.logger.Info($"welreTix.client still running!");
                    }
                } while (clientProcessRunning);

                //final installation
                InstallMsiPackage();
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("DownloadMsiPackage: ERROR " + ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Handles an emergency update from the backend. The flow matches DownloadMsiPackage but
        /// sends no TCP notice to the client. It validates against the hash and signer thumbprint
        /// given in the rescue message instead of serverVersionState and the built-in thumbprint
        /// list, and it installs directly. It returns false on missing metadata, failed validation
        /// or an exception before the install. Install errors are logged, and the method still
        /// returns true.
        /// </summary>
        private bool DownloadRescueMsiPackage(EmergencyUpdateResponseDto rescueData)
        {
            try
            {
                string securityPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ServiceSecurity\";
                // Read before the download, so the following msiexec call passes the mode that was
                // current at this moment.
                mode = GetCurrentInstalledMsiMode();

                // Same concatenation rule as the regular path: UpdateURL must end with a
                // separator.
                downloadPath = rescueData.UpdateURL + rescueData.UpdateName;
                localPath = Path.Combine(securityPath, rescueData.UpdateName);

                // Creating the folder through DirectoryInfo has the same effect as
                // Directory.CreateDirectory in the other download paths.
                if (!Directory.Exists(securityPath))
                {
                    DirectoryInfo di = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                    di.CreateSubdirectory("ServiceSecurity");

                    File.WriteAllText(securityPath + "SC_Assignments.json", "{ \"Retailer\": \"00000000-0000-0000-0000-000000000000\", \"Customer\": \"00000000-0000-0000-0000-000000000000\"}");
                    GlobalData.logger.Info("Created UpdateAssignmentFile");
                }
                else if (!File.Exists(securityPath + "SC_Assignments.json"))
                {
                    // string retailer, string customer
                    File.WriteAllText(securityPath + "SC_Assignments.json", "{ \"Retailer\": \"00000000-0000-0000-0000-000000000000\", \"Customer\": \"00000000-0000-0000-0000-000000000000\"}");
                    GlobalData.logger.Info("Created UpdateAssignmentFile");
                }

                GlobalData.logger.Info("Start Rescue Download MSI: " + downloadPath);

                Uri fileUri = new Uri(downloadPath);
                WebClient webClient = new WebClient();
                webClient.DownloadFile(fileUri, localPath);
                Thread.Sleep(1000);
                webClient.Dispose();

                //fire client update

                var clientProcessRunning = true;

                do
                {
                    Process[] clientProcess = Process.GetProcessesByName("welreTix.client");

                    if (clientProcess.Length > 0)//null check
                    {
                        foreach (var process in clientProcess)
                        {
                            try
                            {
                                process.Kill();
                            }
                            catch (Exception ex)
                            {
                                GlobalData.logger.Error($"Kill Client: " + ex);
                            }
                        }
                    }

                    Thread.Sleep(5000);

                    if (Process.GetProcessesByName("welreTix.client.exe").Length == 0)
                    {
                        clientProcessRunning = false;
                    }
                    else
                    {
                        GlobalData.logger.Info($"welreTix.client still running!");
                    }
                } while (clientProcessRunning);

                //final installation
                if(!string.IsNullOrEmpty(localPath))
                {
                    // Both the file hash and the signer thumbprint must be present. Otherwise the
                    // downloaded file is left uninstalled.
                    if (string.IsNullOrWhiteSpace(rescueData.UpdateHash) || string.IsNullOrWhiteSpace(rescueData.CertHash))
                    {
                        GlobalData.logger.Error("Rescue MSI verification metadata missing.");
                        return false;
                    }

                    // ValidateMsiCertOld compares the signer's SHA-1 thumbprint with the rescue
                    // message's CertHash, ignoring case. The hash comparison is exact.
                    if (!ValidateMsiPackage(localPath, rescueData.UpdateHash) || !ValidateMsiCertOld(localPath, rescueData.CertHash))
                    {
                        GlobalData.logger.Error("Rescue MSI validation failed.");
                        return false;
                    }

                    try
                    {
                        GlobalData.logger.Debug("MSIexec localpath: " + localPath);

                        if (File.Exists(localPath))
                        {
                            // Waits in 2-second steps until the file can be opened exclusively,
                            // and has no upper limit.
                            while (IsFileLocked())
                            {
                                Thread.Sleep(2000);
                            }

                            // The install runs synchronously. The returned text is msiexec's
                            // standard output, and any exit code is not checked.
                            string ret = UpdateController.Command("msiexec", $"/i \"{localPath}\" MODE_ID={((int)mode)} /quiet /norestart /l*v \"msilogfile.txt\"");
                            GlobalData.logger.Debug($"MSIexec result: " + ret);
                        }
                        else
                        {
                            GlobalData.logger.Debug($"MSI not found: " + localPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.Error("InstallMsiPackage: ERROR " + ex);
                    }
                }
                else
                {
                    GlobalData.logger.Debug($"Download Path is NULL or Empty: " + downloadPath);
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("DownloadMsiPackage: ERROR " + ex);
                return false;
            }

            return true;
        }

        private void _client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            GlobalData.logger.Info("DownloadMsiPackage Completed");

            //final installation
            InstallMsiPackage();
        }

        /// <summary>
        /// Installs the file at localPath with the mode property, but only after its SHA-256
        /// matches serverVersionState.ValidationHash and its signer thumbprint is on the built-in
        /// list. Every failure is logged and leaves the package uninstalled. Nothing is thrown or
        /// returned, so callers cannot tell whether the install ran.
        /// </summary>
        private void InstallMsiPackage()
        {
            // Checked before anything else, because ValidateMsiPackage and IsFileLocked both read
            // localPath.
            if (!string.IsNullOrEmpty(localPath))
            {
                // A null serverVersionState would throw here, outside the try below, and the
                // exception would pass to the caller.
                if (string.IsNullOrWhiteSpace(serverVersionState.ValidationHash))
                {
                    GlobalData.logger.Error("MSI verification metadata missing.");
                    return;
                }

                // The hash is checked first. A hash mismatch skips the certificate check.
                if (!ValidateMsiPackage(localPath, serverVersionState.ValidationHash) || !ValidateMsiCert(localPath))
                {
                    GlobalData.logger.Error("MSI validation failed.");
                    return;
                }

                try
                {
                    GlobalData.logger.Debug("MSIexec localpath: " + localPath);

                    if (File.Exists(localPath))
                    {
                        // Each pass of IsFileLocked that finds the file free also sleeps 1 second,
                        // so even an unlocked file adds that delay before msiexec starts.
                        while (IsFileLocked())
                        {
                            Thread.Sleep(2000);
                        }

                        // The mode property was refreshed by the download method that set
                        // localPath.
                        string ret = UpdateController.Command("msiexec", $"/i \"{localPath}\" MODE_ID={((int)mode)} /quiet /norestart /l*v \"msilogfile.txt\"");
                        GlobalData.logger.Debug($"MSIexec result: " + ret);
                    }
                    else
                    {
                        GlobalData.logger.Debug($"MSI not found: " + localPath);
                    }
                }
                catch (Exception ex)
                {
                    GlobalData.logger.Error("InstallMsiPackage: ERROR " + ex);
                }
            }
            else
            {
                GlobalData.logger.Debug($"Download Path is NULL or Empty: " + downloadPath);
            }
        }

        #endregion Private Methods

        private void KillProcess(string pname)
        {
            Process[] processes = Process.GetProcesses();
            Process[] proc = processes.Where(c => c.ProcessName.ToLower().Contains(pname)).ToArray();

            if (proc != null && proc.Length > 0)
            {
                foreach (Process p in proc)
                {
                    GlobalData.logger.Info("Killed Process: " + p.ProcessName);
                    p.Kill();
                }
            }
        }

        /// <summary>
        /// Accepts the MSI only if its Authenticode signer certificate has a SHA-1 thumbprint on a
        /// fixed list. An unsigned or unreadable file throws inside CreateFromSignedFile, which is
        /// logged and returns false.
        /// </summary>
        private bool ValidateMsiCert(string filePath)
        {
            // Thumbprints are stored in lowercase hex, so the file's thumbprint is lowercased
            // before the lookup.
            List<string> fingerPrintListEN = new List<string>() { "fed7fdbd5f04565028e5d1bd3130455b7dacdc15", "07202b6bd77326661e7447ce4515fd43147d2477", "d6a54b14ddf0387b3960442c586c526a3259d2af"};

            try
            {
                // Reads the signer certificate embedded in the file's signature.
                X509Certificate signingCert = X509Certificate.CreateFromSignedFile(filePath);

                // Returns the SHA-1 hash of the certificate as uppercase hex without separators,
                // which is lowercased below.
                var fingerPrintSignedCert = signingCert.GetCertHashString();

                if (!string.IsNullOrEmpty(fingerPrintSignedCert))
                {
                    if (fingerPrintListEN.Contains(fingerPrintSignedCert.ToLower()))
                    {
                        GlobalData.logger.Info("MsiCert Validated!");
                        return true;
                    }
                    else { GlobalData.logger.Info("MsiCert not Validated!"); }
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("ValidateMsiCert: " + ex);
            }
            return false;
        }

        /// <summary>
        /// Used by the rescue path. It is the same signer-thumbprint check as ValidateMsiCert, but
        /// against one caller-supplied thumbprint and ignoring case. A null certFingerPrintString
        /// throws at ToLower inside the try and returns false.
        /// </summary>
        private bool ValidateMsiCertOld(string filePath, string certFingerPrintString)
        {
            try
            {
                X509Certificate signingCert = X509Certificate.CreateFromSignedFile(filePath);

                var fingerPrintSignedCert = signingCert.GetCertHashString();

                if (!string.IsNullOrEmpty(fingerPrintSignedCert))
                {
                    if (fingerPrintSignedCert.ToLower() == certFingerPrintString.ToLower())
                    {
                        GlobalData.logger.Info("MsiCert Validated!");
                        return true;
                    }
                    else { GlobalData.logger.Info("MsiCert not Validated!"); }
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("ValidateMsiCert: " + ex);
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the file's SHA-256 matches compareHash exactly. An unreadable
        /// file produces an empty hash and returns false before any comparison.
        /// </summary>
        private bool ValidateMsiPackage(string filePath, string compareHash)
        {
            var fileHash = GetHashSha256(filePath);

            if (!string.IsNullOrEmpty(fileHash))
            {
                // The comparison is ordinal and case-sensitive, so compareHash must use
                // GetHashSha256's format of uppercase byte pairs joined by dashes, such as
                // "3A-7F-...". The same digest written as lowercase or undashed hex fails.
                if (String.Equals(fileHash, compareHash))
                {
                    GlobalData.logger.Info("MsiHash Validated!");
                    return true;
                }
                else { GlobalData.logger.Info("MsiHash not Validated!"); }
            }

            return false;
        }

        /// <summary>
        /// Computes the SHA-256 of a file. It returns an empty string when the file cannot be
        /// opened or read, because the error is logged and the initial value is kept.
        /// </summary>
        public string GetHashSha256(string filename)
        {
            string hashresult = string.Empty;
            try
            {
                // The file is streamed, so large MSIs are hashed without being loaded into memory.
                using (SHA256 SHA256 = SHA256.Create())
                {
                    Byte[] hash = null;
                    using (FileStream fileStream = File.OpenRead(filename))
                    {
                        hash = SHA256.ComputeHash(fileStream);
                    }
                    // BitConverter formats the 32 bytes as uppercase hex pairs separated by
                    // dashes, which gives a 95-character string.
                    hashresult = BitConverter.ToString(hash);
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error($"GetHashSha256: " + ex);
            }
            return (hashresult);
        }

        /// <summary>
        /// Sends one ASCII message to a local listener and closes the connection. It returns true
        /// once the bytes are written and false on any error. No reply is read.
        /// </summary>
        public static bool SendMessageTcp(int port, string message)
        {
            try
            {
                TcpClient client = new TcpClient("127.0.0.1", port);
                // ASCII encoding turns non-ASCII characters in the JSON into '?'.
                Byte[] data = System.Text.Encoding.ASCII.GetBytes(message);
                NetworkStream stream = client.GetStream();
                stream.Write(data, 0, data.Length);
                stream.Close();
                client.Close();
                return true;

            }
            catch (ArgumentNullException ex)
            {
                GlobalData.logger.Error("ArgumentNullException: {0}", ex);
                return false;
            }
            catch (SocketException se)
            {
                GlobalData.logger.Error("SocketException: {0}", se);
                return false;
            }
            catch (Exception e)
            {
                GlobalData.logger.Error("SendMEssageTcpExeption", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the AgentMode stored as ModeId under HKLM\SOFTWARE\ServiceClient. On a 64-bit OS
        /// it checks the 64-bit registry view first and then the 32-bit view, and the first valid
        /// value wins. Example: a ModeId of "abc" or of an undefined number is logged and the next
        /// view is tried. When no view gives a value, the method returns Basic.
        /// </summary>
        public AgentMode GetCurrentInstalledMsiMode()
        {
            // Check the registry in both 64-bit and 32-bit hives
            RegistryView[] viewsToCheck = Environment.Is64BitOperatingSystem
                ? new[] { RegistryView.Registry64, RegistryView.Registry32 }
                : new[] { RegistryView.Registry32 };

            foreach (var view in viewsToCheck)
            {
                try
                {
                    // OpenBaseKey with an explicit view reads the requested hive whether this
                    // process runs as 32-bit or 64-bit.
                    using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                    using (var key = baseKey.OpenSubKey(@"SOFTWARE\ServiceClient", writable: false))
                    {
                        if (key == null)
                            continue;

                        var modeObj = key.GetValue("ModeId");
                        if (modeObj == null)
                            continue;

                        // Going through ToString accepts both DWORD and string registry values, so
                        // 2 and "2" give the same result.
                        if (!int.TryParse(modeObj.ToString(), out int modeInt))
                        {
                            GlobalData.logger.Warn("Invalid ModeId value: {0}", modeObj);
                            continue;
                        }

                        // Without this check, any integer would cast to AgentMode, and
                        // CheckServices would treat an unknown mode as neither Basic nor GodMode.
                        if (!Enum.IsDefined(typeof(AgentMode), modeInt))
                        {
                            GlobalData.logger.Warn("Unknown AgentMode value: {0}", modeInt);
                            continue;
                        }

                        var result = (AgentMode)modeInt;
                        GlobalData.logger.Info("AgentMode detected: {0} (RegistryView: {1})", result, view);
                        return result;
                    }
                }
                catch (Exception ex)
                {
                    GlobalData.logger.Error(ex, "GetCurrentInstalledMsiMode failed for {0}", view);
                }
            }

            // Basic is also returned when every view threw, so callers always get a mode.
            GlobalData.logger.Warn("No valid AgentMode found in HKLM. Using Basic mode.");
            return AgentMode.Basic;
        }

        /// <summary>
        /// Starts a program through the shell with the "runas" verb, which asks Windows to run it
        /// elevated. It does not wait for the program, so true only means the start succeeded. Any
        /// start failure, including a declined elevation prompt, returns false.
        /// </summary>
        public static bool CommandForDeployment(string command, string arguments)
        {
            bool result = true;

            Process p = new Process();

            try
            {
                ProcessStartInfo info = new ProcessStartInfo();
                // The shell must be used here, because verbs such as "runas" only take effect with
                // UseShellExecute.
                info.UseShellExecute = true;
                info.Arguments = arguments;
                info.FileName = command;
                info.Verb = "runas";
                info.CreateNoWindow = true;
                p.StartInfo = info;
                p.EnableRaisingEvents = true;
                p.Start();
            }
            catch (Exception)
            {
                result = false;
                p.Close();
            }

            return result;
        }

        /// <summary>
        /// Runs a program without a window, optionally as another user, and returns its standard
        /// output once it exits. Each line gets a trailing "\n". Start failures such as a missing
        /// program are not caught and reach the caller.
        /// </summary>
        public static string Command(string command, string arguments, string domain = "", string username = "", string password = "")
        {
            StringBuilder sb = new StringBuilder();

            ProcessStartInfo info = new ProcessStartInfo();
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;
            info.UseShellExecute = false;
            info.Arguments = arguments;
            info.FileName = command;

            // Domain, user name and password are only set when non-blank, so by default the
            // program runs as the current account.
            if (!string.IsNullOrWhiteSpace(domain))
            {
                info.Domain = domain;
            }

            if (!string.IsNullOrWhiteSpace(username))
            {
                info.UserName = username;
            }

            if (!string.IsNullOrWhiteSpace(password))
            {
                // ProcessStartInfo takes the password only as a SecureString, so it is copied in
                // one character at a time.
                var pwd = new System.Security.SecureString();
                for (int x = 0; x < password.Length; x++)
                {
                    pwd.AppendChar(password[x]);
                }

                info.Password = pwd;
            }

            Process p = new Process();
            p.StartInfo = info;
            p.Start();

            string output = String.Empty;

            // Output is read to the end before WaitForExit, so a child that fills the output pipe
            // cannot block forever waiting for a reader.
            while (!p.StandardOutput.EndOfStream)
            {
                output += p.StandardOutput.ReadLine() + "\n";
            }

            p.WaitForExit();

            return output;
        }

        /// <summary>
        /// Reports whether localPath is still held by another handle, by trying to open it with
        /// FileShare.None. Any IOException counts as locked, including a missing file, so a
        /// caller's wait loop only ends once the file exists and is free. A free file costs one
        /// extra second before false is returned.
        /// </summary>
        protected virtual bool IsFileLocked()
        {
            try
            {
                // FileShare.None fails while any other process has the file open, for example an
                // antivirus scan or a write that has not finished.
                using (FileStream stream = File.Open(localPath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }

            Thread.Sleep(1000);
            //file is not locked
            return false;
        }

        /// <summary>
        /// Matches on the service's display name, exactly and case-sensitively, not on its service
        /// name.
        /// </summary>
        public bool DoesServiceExist(string serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();
            var service = services.FirstOrDefault(s => s.DisplayName == serviceName);
            return service != null;
        }

        /// <summary>
        /// Returns the full path of the first MSI in the root security folder whose name starts
        /// with the agent package prefix. It returns an empty string when none is found, and it
        /// creates the folder when missing. Files in the DevPreview subfolder are not searched.
        /// </summary>
        public string FindLocalAgentMsi()
        {
            string securityPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ServiceSecurity\";

            if (Directory.Exists(securityPath))
            {
                var dirInfo = new DirectoryInfo(securityPath);
                // GetFiles returns an empty array, not null, when nothing matches, and the order
                // of its results is not guaranteed.
                var fileInfoArray = dirInfo.GetFiles("*.msi");
                if (fileInfoArray != null)
                {
                    // When several package versions are present, whichever file comes first in the
                    // listing is used.
                    var fileInfo = fileInfoArray.FirstOrDefault(x => x.Name.StartsWith("welreTix.agent_Package"));
                    if (fileInfo != null)
                    {
                        return fileInfo.FullName;
                    }
                }
            }
            else
            {
                // A newly created folder is empty, so this branch always ends with the
                // empty-string result.
                Directory.CreateDirectory(securityPath);
            }

            return string.Empty;
        }
    }
}
