/*
 * Gathers the machine's protection status and reports it to the server: firewall profiles, the
 * antivirus product, Defender feature flags, secure boot and TPM. It also starts Defender scans,
 * reads the last scan result from the Defender event log, flushes DNS and queries BitLocker
 * protectors. SetWindowsSecurityInfo is the main path. It fills a SecurityState from netsh, the
 * SecurityCenter2 WMI namespace and Defender WMI, compares it with
 * GlobalData.CurrentSecurityState, and sends it only when something differs. The two Block flags
 * are shared static state: after a failed SecurityCenter2 query sets one, later calls skip that
 * query. Many failures are logged and turned into false or default values instead of being thrown.
 */
using welreTix.netcore.Controller;
using welreTix.netcore.Data;
using welreTix.netcore.Helper;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller
{
    public static class WindowsSecurityController
    {
        /// <summary>
        /// Set to true by GetSecuritySoftwareData when its SecurityCenter2 query throws, so later
        /// calls skip that query and fall back to GetAvNameFromSystem. Nothing in this class resets
        /// it.
        /// </summary>
        public static bool BlockSecurityCenter2 { get; set; } = false;
        /// <summary>
        /// Same latch for the FirewallProduct query in GetThirdPartyFirewall; once set, the
        /// third-party firewall name stays empty.
        /// </summary>
        public static bool BlockFirewallProduct { get; set; } = false;


        /// <summary>
        /// The returned task is already completed, and the boolean result of StartSecurityScan is
        /// discarded. Progress gets an empty string once the scan command has been handed to the
        /// PowerShell runner.
        /// </summary>
        public static Task InitializeWindowsSecurityFullScan(IProgress<string> progress)
        {
            GlobalData.logger.LogInformation("InitializeWindowsFullScanTask!");
            StartSecurityScan(ScanType.Full);   
            progress.Report(string.Empty);
            return Task.FromResult(string.Empty);   
        }

        public static Task InitializeWindowsSecurityFastScan(IProgress<string> progress)
        {
            GlobalData.logger.LogInformation("InitializeWindowsFastScanTask!");
            StartSecurityScan(ScanType.Fast);
            progress.Report(string.Empty);
            return Task.FromResult(string.Empty);
        }

        /// <summary>
        /// Reads the Defender operational log newest-first until it meets event 1000. It then
        /// joins, oldest first, the text of every collected record whose scan key matches that
        /// event's key. Example: reading 1001(key A), 1116(key A), 1000(key A) yields [1000, 1116,
        /// 1001]; 1116 is neither 1000 nor 1001, so ResultIncident becomes true. Any exception is
        /// logged, and whatever was built so far is returned.
        /// </summary>
        public static LastSecurityScanResult GetLastSecurityScanResult()
        {
            LastSecurityScanResult lastSecurityScanResult = new LastSecurityScanResult();
            try
            {
                EventLogQuery logQuery = new EventLogQuery("Microsoft-Windows-Windows Defender/Operational", PathType.LogName) {ReverseDirection = true};
                var logReader = new EventLogReader(logQuery);

                EventRecord record;
                List<EventRecordData> eventRecords = new List<EventRecordData>();
                string startRecordId = string.Empty;
                bool founStartRecord = false;
                while ((record = logReader.ReadEvent()) != null && !founStartRecord)
                {
                    EventRecordData eventRecord = new EventRecordData();
                    // The third event property serves as the key that groups the records of one
                    // scan. A record without three properties throws and ends the whole read.
                    eventRecord.ScanId = record.Properties[2].Value.ToString();
                    eventRecord.ScanInfo = record.FormatDescription();
                    eventRecord.EventId = record.Id;
                    GlobalData.logger.LogInformation($"EVENTRECORDS \n{eventRecord.ScanInfo}");

                    if(record.Id == 1000)
                    {
                        startRecordId = eventRecord.ScanId;
                        founStartRecord = true;
                    }
                    // Records arrive newest-first, so inserting at index 0 leaves the list in
                    // chronological order.
                    eventRecords.Insert(0, eventRecord);
                }

                // Records from other scans, collected before event 1000 was reached, are dropped
                // here by key.
                List<EventRecordData> eventRecordsLast = eventRecords.Where(x => x.ScanId == startRecordId).ToList();

                foreach(EventRecordData eventRecord in eventRecordsLast)
                {
                    lastSecurityScanResult.ResultInfo += $"{eventRecord.ScanInfo}\n\n";
                    if(eventRecord.EventId != 1000 && eventRecord.EventId != 1001)
                    {
                        lastSecurityScanResult.ResultIncident = true;
                    }
                }
            }
            catch (Exception e)
            {
                GlobalData.logger.LogError($"GetLastSecurityScanResult {e}");
            }
            return lastSecurityScanResult;
        }

        /// <summary>
        /// Builds a Start-MpScan PowerShell command with the given scan type name and passes it to
        /// the shared PowerShellTaskRunner instance.
        /// </summary>
        static void CreateScript(string type)
        {
            string script = $"Start-MPScan -ScanType {type}";
            PowerShellTaskRunner.Instance.RunPowershellCommandLocal(script);
        }  

        /// <summary>
        /// Picks the most recently created subdirectory of the Defender platform folder and returns
        /// its MpCmdRun.exe, or null when that directory or file is absent. GetDirectories throws
        /// if the platform folder itself does not exist.
        /// </summary>
        static FileInfo GetMpCmdRunPath()
        {
            DirectoryInfo di = new DirectoryInfo(@"C:\ProgramData\Microsoft\Windows Defender\Platform");
            if (di != null)
            {
                var dirs = di.GetDirectories().OrderByDescending(d => d.CreationTime);
                var dir = dirs.FirstOrDefault();
                if (dir != null)
                {
                    var executables = dir.GetFiles();
                    return executables.FirstOrDefault(n => n.Name == "MpCmdRun.exe");
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false only when launching the command throws. An enum value other than Fast or
        /// Full runs nothing and still returns true.
        /// </summary>
        public static bool StartSecurityScan(ScanType scanType)
        {
            try
            {
                switch (scanType)
                {
                    case ScanType.Fast:
                        CreateScript("QuickScan");
                        break;
                    case ScanType.Full:
                        CreateScript("FullScan");
                        break;
                }
            }
            catch (Exception e)
            {
                GlobalData.logger.LogError($"StartSecurityScan: {e}");
                return false;
            }
            return true;
        }

        public enum ScanType
        {
            Fast = 1,
            Full = 2
        }

        /// <summary>
        /// Assembles a fresh SecurityState and sends it only if CheckForSecurityStateChanges finds
        /// a difference. The cache in GlobalData is replaced only after a successful send, so a
        /// failed send leaves the old state in place and the next call detects the same change
        /// again. An unchanged state returns true without contacting the server.
        /// </summary>
        public static async Task<bool> SetWindowsSecurityInfo()
        {
           

            SecurityState secState = new SecurityState();

            secState.ThirdPartyFirewall = GetThirdPartyFirewall();
            secState.DomainFirewall = GetFirewallState("domainprofile");
            secState.PublicFirewall = GetFirewallState("publicprofile");
            secState.PrivateFirewall = GetFirewallState("privateprofile");

            // The antivirus name, enabled flag, timestamp and up-to-date flag fill both the
            // antivirus and antispyware fields, since a single product record is used for both.
            AntiVirusSoftwareData? avData = await GetSecuritySoftwareData();
            if(avData != null)
            {
                secState.SpywareName = avData.AntiVirusName;
                secState.AntispywareEnabled = avData.AntiVirusEnabled;
                secState.AntivirusEnabled = avData.AntiVirusEnabled;
                secState.AppIsUpToDate = avData.AntiVirusUpToDate;
                secState.IsMicrosoft = avData.AntiVirusMicrosoft;
                secState.AntivirusLastSignatureUpdate = avData.AntiVirusTimestamp;
                secState.AntispywareLastSignatureUpdate = avData.AntiVirusTimestamp;
            }

            HardwareSecurityChecker hardwareSecurityChecker = new HardwareSecurityChecker();
            secState.secureBoot = hardwareSecurityChecker.IsSecureBootEnabled();
            secState.TpmStatus = hardwareSecurityChecker.GetTpmStatus();

            // Adds the Defender-specific flags (behavior monitor, IOAV, tamper, real-time). These
            // come from Defender WMI regardless of which product was selected above.
            FillAntivirusStates(secState);

            // Secure boot, TPM status and the third-party firewall name are not part of this
            // comparison, so a change in those alone does not trigger a send.
            if (CheckForSecurityStateChanges(secState))
            {
                if (await GlobalData.Connection.SendSecurityState(secState))
                {
                    GlobalData.CurrentSecurityState = secState;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tries each candidate name in list order, so an earlier name wins when several match. For
        /// each name it checks the installed-software list, then event log display names, then
        /// running process names, using case-sensitive Contains. Returns "unknown" when nothing
        /// matches.
        /// </summary>
        public static async Task<string> GetAvNameFromSystem()
        {
            List<string> avNames = new List<string> { "G DATA", "Windows Defender", "Kaspersky"};

            foreach(var avName in avNames)
            {
                if(GlobalData.SoftwareDataList != null && GlobalData.SoftwareDataList.FirstOrDefault(x => x.DisplayName.Contains(avName)) != null)
                {
                    return avName;
                }

                if(EventLog.GetEventLogs().FirstOrDefault(x => x.LogDisplayName.Contains(avName)) != null)
                {
                    return avName;
                }
                // Process enumeration waits, polling once per second, until the process-report
                // thread signals it has finished.
                while(GlobalData.ProcessReportThreadIsRunning)
                {
                    await Task.Delay(1000);
                }

                if(Process.GetProcesses().FirstOrDefault(x => x.ProcessName.Contains(avName)) != null)
                {
                    return avName;
                }
            }

            return "unknown";
        }

        /// <summary>
        /// Scans the configured log from newest to oldest, but only within the last EventlogHours
        /// hours. It returns false if an entry with EventlogId appears in that window. Example:
        /// with EventlogHours 24, an entry 30 hours old ends the scan; a matching entry 5 hours old
        /// makes the result false. A missing log or an empty window leaves the result true.
        /// </summary>
        public static bool CheckAntiVirusUpToDate(AntiVirusUpdateCheckData checkData)
        {
            bool antivirusUpToDate = true;
            #pragma warning disable CA1416 // Validate platform compatibility
            // EventlogQuery selects the reader: the classic EventLog API for classic logs
            // (matching on InstanceId), or EventLogReader for channel logs such as the Defender
            // operational log (matching on event Id).
            if (!checkData.EventlogQuery)
            {
                var log = EventLog.GetEventLogs().FirstOrDefault(x => x.Log == checkData.EventlogPath);
                if(log != null)
                {
                    // Entries are indexed oldest first, so counting down from Count - 1 walks
                    // newest-first and allows stopping at the first entry outside the window.
                    for(int i = log.Entries.Count - 1; i >= 0; i--)
                    {
                        TimeSpan ts = DateTime.Now - log.Entries[i].TimeGenerated;
                        if (ts.TotalHours > checkData.EventlogHours)
                        {
                            break;
                        }
                        if (log.Entries[i].InstanceId == checkData.EventlogId) 
                        { 
                            antivirusUpToDate = false;
                            break;
                        }
                    }
                }
            }
            else
            {
                EventLogQuery logQuery = new EventLogQuery(checkData.EventlogPath, PathType.LogName) { ReverseDirection = true };
                var logReader = new EventLogReader(logQuery);

                EventRecord record;
                bool stopRead = false;
                while ((record = logReader.ReadEvent()) != null && !stopRead)
                {
                    // A record without a creation time is skipped and does not end the read.
                    if(record.TimeCreated != null)
                    {
                        TimeSpan ts = DateTime.Now - (DateTime)record.TimeCreated;
                        if (ts.TotalHours <= checkData.EventlogHours)
                        {
                            if (record.Id == checkData.EventlogId)
                            {
                                antivirusUpToDate = false;
                                stopRead = true;
                            }
                        }
                        else
                        {
                            stopRead = true;
                        }
                    }
                }
            }
            #pragma warning restore CA1416 // Validate platform compatibility
            return antivirusUpToDate;
        }

        /// <summary>
        /// Sends the device-security identifiers as a JSON list, only when at least one was found.
        /// The method returns true whether or not the upload succeeds.
        /// </summary>
        public static async Task<bool> UpdateDeviceSecurityInfo()
        {
            List<DeviceSecurityInfoModel> modelList = new List<DeviceSecurityInfoModel>();
            DeviceSecurityInfoModel iks = GetIkarusSpavDeviceId();
            if(iks != null)
            {
                modelList.Add(iks);
            }

            if(modelList.Count() > 0)
            {
                string json = JsonConvert.SerializeObject(modelList);
                await GlobalData.Connection.UpdateDeviceSecurityInfoJson(json);
            }

            return true;
        }

        private static void GetDomain()
        {
            var domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
        }

        /// <summary>
        /// Compares the live state with the cached GlobalData.CurrentSecurityState field by field
        /// and returns true at the first difference. The cached state must be non-null before this
        /// is called.
        /// </summary>
        private  static bool CheckForSecurityStateChanges(SecurityState liveState)
        {
            if(liveState.DomainFirewall != GlobalData.CurrentSecurityState.DomainFirewall)
            {
                return true;
            }
            if (liveState.PrivateFirewall != GlobalData.CurrentSecurityState.PrivateFirewall)
            {
                return true;
            }
            if (liveState.PublicFirewall != GlobalData.CurrentSecurityState.PublicFirewall)
            {
                return true;
            }
            if (liveState.RealTimeProtection != GlobalData.CurrentSecurityState.RealTimeProtection)
            {
                return true;
            }
            if (liveState.AntispywareEnabled != GlobalData.CurrentSecurityState.AntispywareEnabled)
            {
                return true;
            }
            if (liveState.AntivirusEnabled != GlobalData.CurrentSecurityState.AntivirusEnabled)
            {
                return true;
            }
            if (liveState.BehaviorMonitorEnabled != GlobalData.CurrentSecurityState.BehaviorMonitorEnabled)
            {
                return true;
            }
            if (liveState.IoavProtection != GlobalData.CurrentSecurityState.IoavProtection)
            {
                return true;
            }
            if (liveState.TamperProtected != GlobalData.CurrentSecurityState.TamperProtected)
            {
                return true;
            }
            if (liveState.SpywareName != GlobalData.CurrentSecurityState.SpywareName)
            {
                return true;
            }
            if (liveState.AntispywareLastSignatureUpdate != GlobalData.CurrentSecurityState.AntispywareLastSignatureUpdate)
            {
                return true;
            }
            if (liveState.AntivirusLastSignatureUpdate != GlobalData.CurrentSecurityState.AntivirusLastSignatureUpdate)
            {
                return true;
            }
            if (liveState.AppIsUpToDate != GlobalData.CurrentSecurityState.AppIsUpToDate)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Copies four protection flags from Defender's MSFT_MpComputerStatus WMI class into
        /// secState. If several instances are returned, the last one wins. A null WMI property
        /// converts to false. On failure the fields keep their defaults and the message goes to
        /// standard error instead of the logger.
        /// </summary>
        private static void FillAntivirusStates(SecurityState secState)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(@"root\Microsoft\Windows\Defender", "SELECT * FROM MSFT_MpComputerStatus"))
                {
                    using (var objCol = searcher.Get())
                    {
                        
                        foreach (var o in objCol)
                        {                           
                            ManagementObject managementObject = (ManagementObject)o;
                            secState.BehaviorMonitorEnabled = Convert.ToBoolean(managementObject["BehaviorMonitorEnabled"]);
                            secState.IoavProtection = Convert.ToBoolean(managementObject["IoavProtectionEnabled"]);
                            secState.TamperProtected = Convert.ToBoolean(managementObject["IsTamperProtected"]);
                            secState.RealTimeProtection = Convert.ToBoolean(managementObject["RealTimeProtectionEnabled"]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("FillAntivirusStates: " + e.Message);
            }
        }

        /// <summary>
        /// Lists SecurityCenter2 antivirus products. It prefers the newest enabled non-Microsoft
        /// product and otherwise takes the newest product overall. When the query is blocked, fails
        /// before adding any product, or finds none, a record is synthesized from
        /// GetAvNameFromSystem instead.
        /// </summary>
        private static async Task<AntiVirusSoftwareData> GetSecuritySoftwareData()
        {
            List<AntiVirusSoftwareData> avSoftwareList = new List<AntiVirusSoftwareData>();

            if (!BlockSecurityCenter2)
            {
                try
                {
                    using (var searcher = new ManagementObjectSearcher(@"root\SecurityCenter2", "SELECT * FROM AntiVirusProduct"))
                    {
                        using (var objCol = searcher.Get())
                        {
                            foreach (var o in objCol)
                            {
                                AntiVirusSoftwareData avScData = new AntiVirusSoftwareData();
                                ManagementBaseObject managementObject = o;
                                avScData.AntiVirusName = managementObject["displayName"] != null ? managementObject["displayName"].ToString() : string.Empty;

                                int val;
                                if (int.TryParse(managementObject["productState"] != null ? managementObject["productState"].ToString() : string.Empty, out val))
                                {
                                    avScData.AntiVirusProductState = val;
                                }

                                string avTimestamp = managementObject["timestamp"] != null ? managementObject["timestamp"].ToString() : string.Empty;
                                // The timestamp must be in the RFC 1123 "R" pattern. A missing or
                                // malformed value throws, which ends the loop, logs the error and
                                // sets BlockSecurityCenter2. Products already added are still
                                // used.
                                avScData.AntiVirusTimestamp = DateTime.ParseExact(avTimestamp.Trim(), "R", CultureInfo.InvariantCulture);

                                avSoftwareList.Add(avScData);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    GlobalData.logger.LogError($"GetSecuritySoftwareData MOS: {e}");
                    BlockSecurityCenter2 = true;
                }
            }
            

            if(avSoftwareList.Count > 0)
            {
                // Sorting newest-first means that, among several enabled third-party products, the
                // one with the latest timestamp is reported.
                foreach(var sw in avSoftwareList.OrderByDescending(x => x.AntiVirusTimestamp).ToList())
                {
                    if(!sw.AntiVirusMicrosoft && sw.AntiVirusEnabled)
                    {
                        return sw;
                    }
                }
                return avSoftwareList.OrderByDescending(x => x.AntiVirusTimestamp).FirstOrDefault();
            }
            else
            {
                string avSoftwareName = await GetAvNameFromSystem();
                // The timestamp is the current time, so in practice the signature-update fields
                // differ from the cached state on each call. CheckForSecurityStateChanges then
                // reports a change.
                return new AntiVirusSoftwareData() { AntiVirusName = avSoftwareName, AntiVirusEnabled = true, AntiVirusTimestamp = DateTime.Now };

            }
        }

        /// <summary>
        /// Returns true once ipconfig has started and exited, whatever its exit code. It returns
        /// false only if starting or waiting throws.
        /// </summary>
        public static bool FlushDNS()
        {
            using (Process process = new Process())
            {
                process.StartInfo = new ProcessStartInfo { FileName = "ipconfig", Arguments = $"/flushdns", UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
                try
                {
                    process.Start();
                    process.WaitForExit();
                    process.Close();
                }
                catch (Exception e)
                {
                    GlobalData.logger.LogError($"FlushDNS" + e);
                    process.Close();
                    return false;
                }
                GlobalData.logger.LogInformation("DNS-flushed!");
                return true;
            }
        }
         
        /// <summary>
        /// Returns the display name of the last FirewallProduct instance enumerated, or an empty
        /// string if there is none or the query is blocked.
        /// </summary>
        private static string GetThirdPartyFirewall()
        {
            string name = string.Empty;

            if (!BlockFirewallProduct)
            {
                try
                {
                    using (var searcher = new ManagementObjectSearcher(@"root\SecurityCenter2", "SELECT * FROM FirewallProduct"))
                    {
                        using (var objCol = searcher.Get())
                        {
                            foreach (var o in objCol)
                            {                            
                                ManagementBaseObject managementObject = o;
                                name = managementObject["displayName"] != null ? managementObject["displayName"].ToString() : string.Empty;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    GlobalData.logger.LogError($"GetThirdPartyFirewall MOS: {e}");
                    BlockFirewallProduct = true;
                }
            }
            return name;
        }

        /// <summary>
        /// Runs netsh for one firewall profile and treats the profile as enabled as soon as any
        /// output line contains EIN or ON. Errors are logged and yield false.
        /// </summary>
        private static bool GetFirewallState(string firewallprofile)
        {
            bool firewallstate = false;

            using (Process process = new Process())
            {
                process.StartInfo = new ProcessStartInfo { FileName = "Netsh", Arguments = $"Advfirewall show {firewallprofile} state", UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
                try
                {
                    process.Start();

                    while (!process.StandardOutput.EndOfStream)
                    {
                        var test = process.StandardOutput.ReadLine();

                        if (test.Contains("EIN") || test.Contains("ON"))
                        {
                            firewallstate = true;
                            break;
                        }
                    }

                    process.WaitForExit();
                }
                catch (Exception e)
                {
                    GlobalData.logger.LogError("GetFirewallState: " + e);
                }
                process.Close();
                return firewallstate;
            }
        }

        /// <summary>
        /// Runs manage-bde -protectors &lt;drive&gt; -get and returns true only for exit code 0.
        /// Passing arguments through ArgumentList keeps the drive value a single argument; a null
        /// drive becomes an empty argument. Output is read to the end before WaitForExit, so the
        /// redirected pipe is drained.
        /// </summary>
        public static bool SetBitLockerRecoveryKey(string driveLetter)
        {
            using (Process process = new Process())
            {
                process.StartInfo = new ProcessStartInfo { FileName = "manage-bde", UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true };
                process.StartInfo.ArgumentList.Add("-protectors");
                process.StartInfo.ArgumentList.Add(driveLetter ?? string.Empty);
                process.StartInfo.ArgumentList.Add("-get");
                try
                {
                    process.Start();
                    

                    string stext = string.Empty;
                    while (!process.StandardOutput.EndOfStream)
                    {
                        var test = process.StandardOutput.ReadLine().ToLower();
                        stext += test + " ";
                    }
                    process.WaitForExit();
                    var ec = process.ExitCode;
                    process.Close();
                    if (ec == 0)
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    GlobalData.logger.LogError($"SetBitLockerRecoveryKey {driveLetter} > {e}");
                    process.Close();
                }
                return false;
            }
        }

        /// <summary>
        /// Reads DeviceId from a fixed HKLM key path and wraps it as a Spav model. It returns null
        /// when the value is missing or empty, which UpdateDeviceSecurityInfo treats as nothing to
        /// send.
        /// </summary>
        private static DeviceSecurityInfoModel GetIkarusSpavDeviceId()
        {
            DeviceSecurityInfoModel model = new DeviceSecurityInfoModel();
            string deviceId = welreTix.netcore.Controller.RegistryManagerController.GetRegistryValue(Registry.LocalMachine, "DeviceId", new string[] { "Software", "Ikarus", "guardx", "cloud" });
            if (!string.IsNullOrEmpty(deviceId))
            {
                model.ReferenceId = deviceId;
                model.ModelType = DeviceSecurityInfoModelType.Spav;
                return model;
            }
            return null;
        }

    }
}
