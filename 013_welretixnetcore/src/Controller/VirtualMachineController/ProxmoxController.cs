/*
 * Manages Proxmox virtual machines on the local host by running qm commands through bash and
 * parsing their text output. InitVirtualMachineController loads the last stored VM list from the
 * server and then calls GetVms. GetVms lists the VMs, reads cores and a serial for each, and
 * writes a new serial where none is found. It then reconciles the result against the previous list
 * and raises incidents for missing or stopped VMs. The shared Changes flag collects any difference
 * found in that pass; when it is set, the fresh list replaces VirtualMachines and is uploaded
 * through WriteLiveStateToDataBase. Command methods quote their arguments with ShellQuote and
 * signal failure through the "ERROR" text that ExecuteCommand puts into failed results.
 */
using welreTix.netcore;
using welreTix.netcore.Data;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Diagnostics;

namespace welreTix.netcore.Controller.VirtualMachineController
{
    public class ProxmoxController : IVirtualMachineController
    {
        /// <summary>
        /// Last known VM list; it stays null until InitVirtualMachineController runs, and GetVms
        /// then fails in its reconciliation block because Count() is called on it.
        /// </summary>
        public List<VirtualMachineDevice> VirtualMachines { get; set; }
        /// <summary>
        /// Set whenever GetVms sees a difference or writes a serial, and cleared only after an
        /// upload, so a pass that returns false early leaves it set for the next pass.
        /// </summary>
        public bool Changes { get; set; }
        private readonly ILogger<object> _logger;
        public ProxmoxController(ILogger<object> logger)
        {
            this._logger = logger;
        }
        public bool CheckpointVm(string vmID, string snapShotName)
        {
            string cmdResult = ExecuteCommand($"qm snapshot {ShellQuote(vmID)} {ShellQuote(snapShotName)}");
            _logger.LogInformation($"ReStartVmProxmox: {cmdResult}");
            // Returns true when the result contains "ERROR", that is when ExecuteCommand saw
            // stderr output, a non-zero exit code or an exception; every qm action method below
            // uses this same convention.
            return cmdResult.Contains("ERROR");
        }
        public async Task<bool> GetVms(bool init = false)
        {
            List<VirtualMachineDevice> pmDeviceList = [];
            try
            {
                string pmList = ExecuteCommand("qm list");
                string[] lines = pmList.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                // The first line of qm list is the column header, hence the loop starts at index
                // 1.
                for (int i = 1; i < lines.Length; i++)
                {
                    // For a row "100 web01 running 2048 32.00 1234" this gives DeviceID "100",
                    // DeviceName "web01", RunningState running, RAMSize "2048" and DiskSpace
                    // "32.00"; rows with fewer than five fields are skipped.
                    string[] parts = lines[i].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length >= 5)
                    {
                        // A status that matches no VirtualMachineRunningState member makes
                        // Enum.Parse throw, which ends the whole pass with false. Each VM costs
                        // two qm config calls, one for cores and one for the serial.
                        VirtualMachineDevice pmDevice = new VirtualMachineDevice()
                        {
                            DeviceID = parts[0],
                            DeviceName = parts[1],
                            RunningState = System.Enum.Parse<VirtualMachineRunningState>(parts[2]),
                            RAMSize = parts[3],
                            DiskSpace = parts[4],
                            CpuCores = GetCpuCores(parts[0]),
                            SerialNumber = GetSerialNumber(parts[0])
                        };
                        // "Unknown" is what GetSerialNumber returns when no serial is configured;
                        // a GUID serial is then written into the VM config, and an empty result
                        // leaves SerialNumber empty without flagging a change.
                        if (pmDevice.SerialNumber == "Unknown")
                        {
                            pmDevice.SerialNumber = SetSerialNumber(parts[0]);
                            if (!string.IsNullOrEmpty(pmDevice.SerialNumber))
                            {
                                _logger.LogInformation("_vm.SerialNumber: " + pmDevice.SerialNumber);
                                Changes = true;
                            }
                        }
                        pmDeviceList.Add(pmDevice);
                    }
                }
            }
            catch (Exception ex1)
            {
                _logger.LogError($"Fehler beim Abrufen der VMs Proxmox: {ex1}");
                return false;
            }
            try
            {
                // Walks backwards so RemoveAt does not shift indexes still to be visited. VMs are
                // matched by DeviceName, not DeviceID, so a renamed VM counts as removed and then
                // added.
                for (int i = VirtualMachines.Count() - 1; i >= 0; i--)
                {
                    if (pmDeviceList.FirstOrDefault(x => x.DeviceName == VirtualMachines[i].DeviceName) == null)
                    {
                        // Only VMs whose CheckDeviceState is on raise incidents; that flag comes
                        // from the earlier list, since freshly parsed devices default to false.
                        if (VirtualMachines[i].CheckDeviceState)
                        {
                            await GlobalData.welretixRestClient.SendDeviceIncident("Proxmox Warning (" + VirtualMachines[i].DeviceName + ")", VirtualMachines[i].DeviceName + " was not found!", TicketCustomNotificationType.Proxmox, "", VirtualMachines[i].DeviceName);
                        }
                        VirtualMachines.RemoveAt(i);
                        Changes = true;
                    }
                }
                foreach (var pmitem in pmDeviceList)
                {
                    var checkVMNew = VirtualMachines.FirstOrDefault(x => x.DeviceName == pmitem.DeviceName);
                    if (checkVMNew == null)
                    {
                        VirtualMachines.Add(pmitem);
                        Changes = true;
                    }
                    else
                    {
                        //Prüfung ob der RunningState geändert wurde!
                        if (pmitem.RunningState != checkVMNew.RunningState)
                        {
                            checkVMNew.RunningState = pmitem.RunningState;
                            Changes = true;
                        }
                        // Incident records that a not-running warning was already sent, so each
                        // outage warns once; a VM back in running state clears it, so a later stop
                        // warns again.
                        if (checkVMNew.Incident && checkVMNew.RunningState == VirtualMachineRunningState.running)
                        {
                            checkVMNew.Incident = false;
                        }
                        if (checkVMNew.CheckDeviceState && checkVMNew.RunningState != VirtualMachineRunningState.running && !checkVMNew.Incident)
                        {
                            await GlobalData.welretixRestClient.SendDeviceIncident("Proxmox Warning (" + checkVMNew.DeviceName + ")", checkVMNew.DeviceName + " is not Running!", TicketCustomNotificationType.Proxmox, "", checkVMNew.DeviceName);
                            checkVMNew.Incident = true;
                        }
                        // Copying these flags onto the fresh object keeps them when pmDeviceList
                        // replaces VirtualMachines below; flag updates alone do not set Changes,
                        // and without a replace the existing objects still hold them.
                        pmitem.CheckDeviceState = checkVMNew.CheckDeviceState;
                        pmitem.Incident = checkVMNew.Incident;
                    }
                }
            }
            catch (Exception ex1)
            {
                _logger.LogError($"Fehler beim Changes Check VMs Proxmox: {ex1}");
                return false;
            }
            // init forces the replace and upload on the first pass even when nothing differs. The
            // upload is not awaited, because WriteLiveStateToDataBase is async void.
            if (Changes || init)
            {
                VirtualMachines = pmDeviceList;
                WriteLiveStateToDataBase();
                Changes = false;
            }
            return true;
        }
        /// <summary>
        /// Scans qm config output for the "cores:" line, so "cores: 4" gives "4"; a missing line or
        /// an exception gives "Unbekannt".
        /// </summary>
        private string GetCpuCores(string deviceId)
        {
            try
            {
                string pmDevice = ExecuteCommand($"qm config {deviceId}");
                string[] pmDeviceLines = pmDevice.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                foreach (string pmDeviceLine in pmDeviceLines)
                {
                    if (pmDeviceLine.StartsWith("cores:"))
                    {
                        return pmDeviceLine.Replace("cores:", "").Trim();
                    }
                }
            }
            catch (Exception ex1)
            {
                _logger.LogError($"Fehler beim Abrufen der CPU-Kerne für VM {deviceId}: {ex1}");
            }
            return "Unbekannt";
        }
        /// <summary>
        /// Takes the first args line mentioning serial, splits it on commas and returns the value
        /// of a piece that starts with "serial" and splits on '=' into exactly two parts. For
        /// example "args: -smbios type=2,serial=abc" gives "abc". Anything else yields "Unknown",
        /// which GetVms reads as having no serial.
        /// </summary>
        private string GetSerialNumber(string deviceId)
        {
            try
            {
                _logger.LogInformation("GetSerialNumber for " + deviceId);
                string pmDevice = ExecuteCommand($"qm config {deviceId}");
                string[] pmDeviceLines = pmDevice.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                foreach (string pmDeviceLine in pmDeviceLines)
                {
                    if (pmDeviceLine.StartsWith("args:") && pmDeviceLine.Contains("serial"))
                    {
                        //args: -smbios type=2, serial=3ea7d444 - 94e7 - 49d5 - afb2 - cf0fb8e78c78
                        var val = pmDeviceLine.Split(",");
                        if (val != null && val.Length > 0)
                        {
                            foreach (var valInfo in val)
                            {
                                if (valInfo.StartsWith("serial"))
                                {
                                    var serialNumbers = valInfo.Split('=');
                                    if (serialNumbers != null && serialNumbers.Length == 2)
                                    {
                                        _logger.LogInformation("GetSerialNumber found: " + serialNumbers[1]);
                                        return serialNumbers[1];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex1)
            {
                _logger.LogError($"Fehler beim Abrufen der Seriennummer für VM {deviceId}: {ex1}");
            }
            return "Unknown";
        }
        /// <summary>
        /// Writes a fresh GUID into the VM's args as the serial and returns it only when qm's
        /// output contains "update"; otherwise, or on an exception, returns an empty string, which
        /// callers read as failure.
        /// </summary>
        private string SetSerialNumber(string deviceId)
        {
            try
            {
                string sn = Guid.NewGuid().ToString();
                _logger.LogInformation($"SetSerialNumber {sn} for: {deviceId}");
                string pmDevice = ExecuteCommand($"qm set {deviceId} --args \" - smbios type = 2, serial ={sn}\"");
                _logger.LogInformation($"SetSerialNumber configResult: {pmDevice}");
                if (pmDevice.Contains("update"))
                {
                    return sn;
                }
            }
            catch (Exception ex1)
            {
                _logger.LogError($"Fehler beim setzen der Seriennummer für VM {deviceId}: {ex1}");
            }
            return string.Empty;
        }
        /// <summary>
        /// Each row not starting with "ID" becomes a snapshot, named by its first field with its
        /// second field parsed as the time; on an exception the error is logged and the rows
        /// collected so far are still returned.
        /// </summary>
        public List<VmSnapshot> GetVmSnapshots(string vmID)
        {
            List<VmSnapshot> ret = new List<VmSnapshot>();
            var listsnapshot = ExecuteCommand($"qm listsnapshot {ShellQuote(vmID)}");
            _logger.LogInformation("GetVmSnapshots: " + listsnapshot);
            try
            {
                string[] lines = listsnapshot.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                foreach (string line in lines)
                {
                    if (!line.StartsWith("ID") && !string.IsNullOrWhiteSpace(line))
                    {
                        string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length >= 2)
                        {
                            VmSnapshot snapShot = new VmSnapshot()
                            {
                                Name = parts[0],
                                CreationTime = ParseProxmoxTimestamp(parts[1])
                            };
                            ret.Add(snapShot);
                        }
                    }
                }
            }
            catch (Exception ex1)
            {
                _logger.LogInformation($"GetVmSnapshots ERROR: {ex1.ToString()}");
            }
            return ret;
        }
        /// <summary>
        /// Text that does not parse yields DateTime.MinValue instead of throwing, so one odd row
        /// does not break the listing.
        /// </summary>
        private DateTime ParseProxmoxTimestamp(string timestamp)
        {
            if (!DateTime.TryParse(timestamp, out DateTime parsedTime))
            {
                return DateTime.MinValue;
            }
            return parsedTime;
        }
        /// <summary>
        /// Starts from an empty list so GetVms never sees null. It then takes the server's stored
        /// list when available, so earlier CheckDeviceState settings carry into the first pass, and
        /// GetVms(true) forces an upload.
        /// </summary>
        public async Task<bool> InitVirtualMachineController()
        {
            _logger.LogInformation("InitProxmoxController");
            VirtualMachines = [];
            var restGetVms = await GlobalData.Connection.GetDeviceVirtualMachineControllerInfo();
            if (restGetVms != null)
            {
                VirtualMachines = restGetVms;
            }
            return await GetVms(true);
        }
        public bool RestartVm(string vmID)
        {
            string cmdResult = ExecuteCommand($"qm restart {ShellQuote(vmID)}");
            _logger.LogInformation($"ReStartVmProxmox: {cmdResult}");
            return cmdResult.Contains("ERROR");
        }
        public bool RestoreCheckpointVm(string vmID, string snapShotName)
        {
            string cmdResult = ExecuteCommand($"qm rollback {ShellQuote(vmID)} {ShellQuote(snapShotName)}");
            _logger.LogInformation($"RestoreCheckpointVmProxmox: {cmdResult}");
            return cmdResult.Contains("ERROR");
        }
        public bool StartVm(string vmID)
        {
            string cmdResult = ExecuteCommand($"qm start {ShellQuote(vmID)}");
            _logger.LogInformation($"StartVmProxmox: {cmdResult}");
            return cmdResult.Contains("ERROR");
        }
        public bool StopVm(string vmID)
        {
            string cmdResult = ExecuteCommand($"qm stop {ShellQuote(vmID)}");
            _logger.LogInformation($"StopVmProxmox: {cmdResult}");
            return cmdResult.Contains("ERROR");
        }
        public bool SuspendVm(string vmID)
        {
            string cmdResult = ExecuteCommand($"qm suspend {ShellQuote(vmID)}");
            _logger.LogInformation($"SuspendVmProxmox: {cmdResult}");
            return cmdResult.Contains("ERROR");
        }
        /// <summary>
        /// Unlike SuspendVm, the --todisk 1 option writes the VM state to disk.
        /// </summary>
        public bool SaveVm(string vmID)
        {
            string cmdResult = ExecuteCommand($"qm suspend {ShellQuote(vmID)} --todisk 1");
            _logger.LogInformation($"SaveVmProxmox: {cmdResult}");
            return cmdResult.Contains("ERROR");
        }
        public bool RemoveCheckpointVm(string vmID, string snapShotName)
        {
            string cmdResult = ExecuteCommand($"qm delsnapshot {ShellQuote(vmID)} {ShellQuote(snapShotName)}");
            _logger.LogInformation($"RemoveCheckpointVmProxmox: {cmdResult}");
            return cmdResult.Contains("ERROR");
        }
        /// <summary>
        /// True when a new serial was written; it is applied whether or not the VM already has one.
        /// </summary>
        public bool SetSerialnumberVm(string vmID)
        {
            return !string.IsNullOrEmpty(SetSerialNumber(vmID));
        }
        /// <summary>
        /// Runs no check and always reports true.
        /// </summary>
        public Task<bool> CheckForVirtualMachine()
        {
            _logger.LogInformation($"CheckForVirtualMachine wurde aufgerufen.");
            return Task.FromResult(true);
        }
        /// <summary>
        /// Uploads VirtualMachines as JSON with this device's ID and the Proxmox controller type; a
        /// null list leaves the JSON field unset. Being async void, callers cannot await it or
        /// observe its exceptions.
        /// </summary>
        public async void WriteLiveStateToDataBase()
        {
            var input = new InsertOrUpdateDeviceVirtualControllerInfoDto();
            input.DeviceId = GlobalData.DeviceId;
            input.HasVirtualDeviceController = true;
            input.VirtualDeviceControllerType = VirtualDeviceControllerType.Proxmox;
            if (VirtualMachines != null)
            {
                input.VirtualDeviceControllerInfoJson = JsonConvert.SerializeObject(VirtualMachines);
            }
            await GlobalData.Connection.InsertOrUpdateDeviceVirtualControllerInfo(input);
        }
        /// <summary>
        /// Wraps the value in single quotes for bash, drops double quotes and turns each ' into
        /// '\'' (close, escaped quote, reopen); O'Brien becomes 'O'\''Brien' and null becomes ''.
        /// </summary>
        private static string ShellQuote(string value)
        {
            return "'" + (value ?? string.Empty).Replace("\"", string.Empty).Replace("'", "'\\''") + "'";
        }
        /// <summary>
        /// Runs the command through bash -c and returns stdout on success. Any stderr text, even
        /// with exit code 0, gives an "ERROR Proxmox Command" string, a non-zero exit gives "ERROR
        /// ExitCode: n", and an exception gives "ERROR" plus its text; the qm action methods test
        /// for this with Contains.
        /// </summary>
        private string ExecuteCommand(string command)
        {
            _logger.LogInformation("Proxmox ExecuteCommand: " + command);
            Console.WriteLine("Proxmox ExecuteCommand: " + command);
            var processInfo = new ProcessStartInfo
            {
                FileName = "/bin/bash",
                ArgumentList = { "-c", command },
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            try
            {
                using (var process = new Process { StartInfo = processInfo })
                {
                    process.Start();
                    string stdout = process.StandardOutput.ReadToEnd();
                    string stderr = process.StandardError.ReadToEnd();
                    // Standard output is read to the end before standard error, and the wait for
                    // exit comes before ExitCode is read, which it requires.
                    process.WaitForExit();
                    _logger.LogInformation("Output: " + stdout + " Error: " + stderr);
                    Console.WriteLine(stdout);
                    if (!string.IsNullOrEmpty(stderr))
                    {
                        return "ERROR Proxmox Command: " + stderr;
                    }
                    if (process.ExitCode != 0)
                    {
                        return "ERROR ExitCode: " + process.ExitCode.ToString();
                    }
                    return stdout;
                }
            }
            catch (Exception ex)
            {
                return "ERROR " + ex.ToString();
            }
        }
    }
}
