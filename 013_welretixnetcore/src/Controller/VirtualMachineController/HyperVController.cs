/*
 * Monitors and controls Hyper-V virtual machines on the local host. InitVirtualMachineController
 * loads the stored machine list into VirtualMachines and then calls GetVms(true). GetVms reads
 * every Msvm_ComputerSystem through WMI and fills in CPU, RAM, guest OS and snapshots per VM GUID
 * through the Get* lookups. It then merges the result with the stored list by name to raise
 * incidents and set Changes, and on a change or a first run it replaces VirtualMachines and
 * serializes it through WriteLiveStateToDataBase. Start, stop, save and suspend go through
 * ChangeVmState's WMI RequestStateChange call, and restart goes through PowerShellTaskRunner.
 * Checkpoints are created, removed and restored by a hidden powershell.exe that runs a
 * Base64-encoded script built from quoted names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Management.Automation;
using System.Text;
using System.Threading.Tasks;
using welreTix.netcore.Data;
using welreTix.netcore;
using Microsoft.Extensions.Logging;
using Microsoft.Management.Infrastructure;
using Newtonsoft.Json;

namespace welreTix.netcore.Controller.VirtualMachineController;

public class HyperVController : IVirtualMachineController
{
    private readonly ILogger<object> _logger;
    /// <summary>
    /// Null until InitVirtualMachineController assigns it. GetVms reads it as the previous state
    /// for the merge and then may swap in a fresh list, so a reference taken earlier can point at a
    /// list that is no longer the stored one.
    /// </summary>
    public List<VirtualMachineDevice> VirtualMachines { get; set; }
    /// <summary>
    /// Set by the merge in GetVms when a machine appears, disappears, or changes running state or
    /// snapshot count. It is cleared only after the list has been replaced and handed to
    /// WriteLiveStateToDataBase, so if GetVms fails after setting it, a pending true carries into
    /// the next call.
    /// </summary>
    public bool Changes { get; set; }

    public HyperVController(ILogger<object> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Doubles backslashes before prefixing single quotes with one; the reverse order would double
    /// the backslash just added. For example a\b'c becomes a\\b\'c, which WQL reads back as a\b'c
    /// inside a single-quoted literal. Null is treated as an empty string.
    /// </summary>
    private static string EscapeWql(string? value)
    {
        return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
    }

    /// <summary>
    /// Wraps the value in a single-quoted PowerShell literal, where nothing is expanded and a quote
    /// is written by doubling it. PowerShell also treats the typographic single quotes U+2018 to
    /// U+201B as quote characters, so each of them is doubled too. Example: it's becomes 'it''s'.
    /// </summary>
    private static string QuotePowerShell(string? value)
    {
        string escaped = (value ?? string.Empty)
            .Replace("'", "''")
            .Replace("\u2018", "\u2018\u2018")
            .Replace("\u2019", "\u2019\u2019")
            .Replace("\u201A", "\u201A\u201A")
            .Replace("\u201B", "\u201B\u201B");
        return "'" + escaped + "'";
    }

    /// <summary>
    /// The -EncodedCommand switch takes the Base64 of the script's UTF-16LE bytes, which is what
    /// Encoding.Unicode produces. Passing the script this way keeps its quotes away from the
    /// Windows command-line parser.
    /// </summary>
    private static string BuildPowerShellArguments(string script)
    {
        return "-EncodedCommand " + Convert.ToBase64String(Encoding.Unicode.GetBytes(script));
    }

    /// <summary>
    /// Every instance with a matching ElementName gets the request, so duplicate names change all
    /// of them. WMI errors are printed and rethrown to the caller.
    /// </summary>
    public void ChangeVmState(string vmName, ushort state)
    {
        try
        {
            // Verbindung zum lokalen WMI-Namespace herstellen
            var scope = new ManagementScope(@"\\.\root\virtualization\v2");
            // An unreachable or absent namespace throws here; the catch below prints it and
            // rethrows it.
            scope.Connect();

            // Abfrage: Suche nach der VM anhand ihres Namens
            var query = new ObjectQuery($"SELECT * FROM Msvm_ComputerSystem WHERE ElementName = '{EscapeWql(vmName)}'");

            using (var searcher = new ManagementObjectSearcher(scope, query))
            using (var collection = searcher.Get())
            {
                // If no machine has that ElementName, the loop body never runs, nothing is logged
                // and the method returns normally, so the Start, Stop, Save and Suspend wrappers
                // report true.
                foreach (ManagementObject vm in collection)
                {
                    Console.WriteLine($"VM gefunden: {vm["ElementName"]}");

                    // Hole die RequestStateChange Methode der VM
                    var parameters = vm.GetMethodParameters("RequestStateChange");
                    // state is the raw RequestedState code chosen by the wrapper: StartVm 2,
                    // StopVm 3, SaveVm 32769, SuspendVm 9.
                    parameters["RequestedState"] = state; // Gewünschten Zustand setzen


                    // Methodenaufruf
                    var result = vm.InvokeMethod("RequestStateChange", parameters, null);            
                    // A non-zero ReturnValue is only logged below and does not throw, so the
                    // wrappers still return true for it.
                    ushort returnValue = Convert.ToUInt16(result["ReturnValue"]);

                    // Ergebnis der Methode prüfen
                    if (returnValue == 0)
                    {
                        _logger.LogInformation($"Die VM '{vmName}' wurde erfolgreich auf den Zustand {state} geändert.");
                    }
                    else
                    {
                        _logger.LogError($"Fehler beim Ändern des Zustands der VM '{vmName}'. Rückgabewert: {returnValue}");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Fehler: " + ex.Message);
            // throw; keeps the original stack trace and lets each wrapper turn the exception into
            // false.
            throw;
        }
    }

    /// <summary>
    /// Runs Checkpoint-VM in a hidden powershell.exe, with both names passed as single-quoted
    /// literals inside an encoded script. RemoveCheckpointVm and RestoreCheckpointVm follow the
    /// same steps. Failures here are printed to the console rather than to the logger.
    /// </summary>
    public bool CheckpointVm(string vmName, string snapShotName)
    {
        try
        {
            using (Process process = new Process())
            {
                process.StartInfo.FileName = "powershell.exe";
                process.StartInfo.Arguments = BuildPowerShellArguments($"Checkpoint-VM -Name {QuotePowerShell(vmName)} -SnapshotName {QuotePowerShell(snapShotName)}");
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;

                process.Start();

                // Both redirected streams are drained before WaitForExit, because waiting first
                // could block once the child fills a pipe buffer that nobody reads.
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();

                process.WaitForExit();

                if (process.ExitCode == 0)
                {
                    _logger.LogInformation($"Snapshot '{snapShotName}' für die VM '{vmName}' wurde erfolgreich erstellt.");
                    return true;
                }
                else
                {
                    Console.WriteLine("Fehler beim Erstellen des Snapshots: " + error);
                }
            }

        }
        catch (Exception ex)
        {
            Console.WriteLine("CheckpointVm: " + ex);
        }

        // Reached only when the exit code or an exception shows failure; the log holds the details.
        return false;
    }

    /// <summary>
    /// Takes EnabledState as text and maps 2, 3, 32768 and 32769 to running, off, paused and saved.
    /// Any other code falls to unknown, and so does null when the property is missing.
    /// </summary>
    VirtualMachineRunningState MapRunningState(string stateCode)
    {
        switch (stateCode)
        {
            case "2":
                return VirtualMachineRunningState.running;
            case "32768":
                return VirtualMachineRunningState.paused;
            case "32769":
                return VirtualMachineRunningState.saved;
            case "3":
                return VirtualMachineRunningState.off;
            default:
                return VirtualMachineRunningState.unknown;
        }
    }

    /// <summary>
    /// Scans every Msvm_MemorySettingData instance on the host and picks the first whose InstanceID
    /// contains vmGuid as a substring and has a VirtualQuantity. The result is text, not a number;
    /// no match and a WMI error both give an empty string, and the error is logged.
    /// </summary>
    public string GetRamSize(string vmGuid)
    {
        // A path without a server part connects to the local machine, the same as the \\.\ form
        // used elsewhere in this class.
        string scopePath = @"root\virtualization\v2";
        try
        {
            var scope = new ManagementScope(scopePath);
            scope.Connect();
            string query = "SELECT * FROM Msvm_MemorySettingData";
            using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(query)))
            {
                using (var vms = searcher.Get())
                {
                    foreach (ManagementObject vm in vms)
                    {
                        string? instanceId = vm["InstanceID"]?.ToString();
                        if (instanceId != null && instanceId.Contains(vmGuid)) // Filtere nach der gesuchten GUID
                        { 
                            string? virtualQuantity = vm["VirtualQuantity"]?.ToString();
                            // Appending six zeros multiplies the text by 10^6, so VirtualQuantity
                            // 4096 becomes 4096000000.
                            if (virtualQuantity != null) { return virtualQuantity + "000000"; } //Warum 6 Nullen weil RAM in MB dargestellt wird und wir dieses in Bytes dargestellt haben wollen                      
                        }                       
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetRamSize: " + ex.Message);
        }
        return string.Empty;
    }

    /// <summary>
    /// Same scan as GetRamSize over Msvm_GuestOperatingSystem, returning Caption. An instance whose
    /// InstanceID does not match, or matches without a Caption, is logged at information level
    /// before the scan moves on.
    /// </summary>
    public string GetOperatingSystem(string vmGuid)
    {
        string scopePath = @"root\virtualization\v2";
        try
        {
            var scope = new ManagementScope(scopePath);
            scope.Connect();
            string query = "SELECT * FROM Msvm_GuestOperatingSystem";
            using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(query)))
            {
                using (var vms = searcher.Get())
                {
                    foreach (ManagementObject vm in vms)
                    {
                        string? instanceId = vm["InstanceID"]?.ToString();
                        if (instanceId != null && instanceId.Contains(vmGuid)) // Filtere nach der gesuchten GUID
                        {
                            string? caption = vm["Caption"]?.ToString();
                            if (caption != null) { return caption; }
                        }
                        _logger.LogInformation($"Gefundenes OS: {vm["InstanceID"]}, VirtualQuantity: {vm["Caption"]}");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetOperatingSystem: " + ex.Message);
        }
        return string.Empty;
    }


    /// <summary>
    /// Same scan as GetRamSize over Msvm_ProcessorSettingData, returning VirtualQuantity unchanged
    /// as text.
    /// </summary>
    public string GetCpuCores(string vmGuid)
    {
        string scopePath = @"root\virtualization\v2";
        try
        {
            var scope = new ManagementScope(scopePath);
            scope.Connect();
            string query = "SELECT * FROM Msvm_ProcessorSettingData";
            using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(query)))
            {
                using (var vms = searcher.Get())
                {
                    foreach (ManagementObject vm in vms)
                    {
                        string? instanceId = vm["InstanceID"]?.ToString();
                        if (instanceId != null && instanceId.Contains(vmGuid)) // Filtere nach der gesuchten GUID
                        {
                            string? virtualQuantity = vm["VirtualQuantity"]?.ToString();
                            if (virtualQuantity != null) { return virtualQuantity; }
                        }                      
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("GetCpuCores: "+ex.Message);
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns false when the WMI read or the merge throws, and true otherwise. Any edits the merge
    /// already made to VirtualMachines stay in place on failure. init forces the replace-and-write
    /// step even when nothing changed.
    /// </summary>
    public async Task<bool> GetVms(bool init = false)
    {
        // Built fresh on each call; it becomes VirtualMachines only when something changed or init
        // is set.
        List<VirtualMachineDevice> liveState = new();
        try
        {
            // Verbindung zum lokalen WMI-Namespace herstellen
            var scope = new ManagementScope(@"\\.\root\virtualization\v2");
            scope.Connect();

            // Abfrage: Alle Computersysteme abrufen
            var query = new ObjectQuery("SELECT * FROM Msvm_ComputerSystem");

            using (var searcher = new ManagementObjectSearcher(scope, query))
            using (var collection = searcher.Get())
            {
                foreach (ManagementObject vm in collection)
                {
                    // Hyper-V Host überspringen, nur virtuelle Maschinen übernehmen
                    var description = vm["Description"]?.ToString();
                    // A null Description is kept too, so a system object without a description is
                    // treated as a virtual machine.
                    if (description == null || description == "Microsoft Virtual Machine")
                    {
                        //Alle Properties in String aufsplitten
                        string proplist = "";
                        // Iteriere über alle verfügbaren Eigenschaften des WMI-Objekts
                        foreach (PropertyData property in vm.Properties)
                        {
                            // AdditionalInfos receives every WMI property as a "Name: Value" line.
                            proplist += $"{property.Name}: {property.Value}\n";
                        }

                        // Zusätzliche Informationen extrahieren
                        var name = vm["ElementName"]?.ToString();
                        // For Msvm_ComputerSystem, Name holds the VM GUID and ElementName the
                        // display name. The GUID is stored as SerialNumber and used to find the
                        // related settings.
                        var guid = vm["Name"]?.ToString();

                        VirtualMachineDevice hvstate = new()
                        {
                            DeviceName = name,
                            SerialNumber = guid,
                            AdditionalInfos = proplist

                        };

                        // Status auf Basis des Zustands bestimmen
                        hvstate.RunningState = MapRunningState(vm["EnabledState"]?.ToString());
                        // Each of these four lookups opens its own connection and queries every
                        // instance of its class, so a refresh costs four host-wide queries per
                        // machine. Without a GUID these fields keep their defaults.
                        if (!String.IsNullOrEmpty(guid))
                        {
                            hvstate.CpuCores = GetCpuCores(guid);
                            hvstate.SnapShots = GetVmSnapshots(guid);
                            hvstate.RAMSize = GetRamSize(guid);
                            hvstate.DeviceOS = GetOperatingSystem(guid);
                        }

                        liveState.Add(hvstate);

                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("Fehler beim Abrufen der virtuellen Maschinen: " + ex.Message);
            // A failure while reading leaves VirtualMachines and Changes untouched.
            return false;
        }

        // Check for removed VMs
        try
        {
            // Walking from the end lets RemoveAt(i) drop an entry without shifting the indices
            // still to be visited; with three entries, removing index 1 leaves index 0 where it
            // was. VirtualMachines must already be set by InitVirtualMachineController, or Count
            // throws and the catch returns false.
            for (int i = VirtualMachines.Count() - 1; i >= 0; i--) // Rückwärts iterieren
            {
                // Machines are matched by DeviceName (the ElementName), not by GUID, so a renamed
                // VM counts as one removed machine and one new one.
                var checkVmRem = liveState.FirstOrDefault(x => x.DeviceName == VirtualMachines[i].DeviceName);
                if (checkVmRem == null)
                {
                    //Alarm
                    if (VirtualMachines[i].CheckDeviceState)
                    {
                        // The incident is sent only when monitoring is enabled on the stored
                        // entry, and only on the call that notices the disappearance, because the
                        // entry is removed right after.
                        await GlobalData.welretixRestClient.SendDeviceIncident(
                            "HyperV Warning (" + VirtualMachines[i].DeviceName + ")",
                            VirtualMachines[i].DeviceName + " was not found!",
                            TicketCustomNotificationType.HyperV,
                            "",
                            VirtualMachines[i].DeviceName);
                    }

                    VirtualMachines.RemoveAt(i);
                    Changes = true;
                }
            }
            //Check Changes
            foreach (var hvitem in liveState)
            {
                // A machine not found here is added with whatever CheckDeviceState and Incident
                // defaults VirtualMachineDevice gives it, since liveState entries carry no stored
                // flags.
                VirtualMachineDevice? checkVMNew = VirtualMachines.FirstOrDefault(x => x.DeviceName == hvitem.DeviceName);
                if (checkVMNew == null)
                {
                    //New Entry!
                    VirtualMachines.Add(hvitem);
                    Changes = true;
                }
                else
                {
                    //State Change
                    if (hvitem.RunningState != checkVMNew.RunningState)
                    {
                        checkVMNew.RunningState = hvitem.RunningState;
                        Changes = true;
                    }

                    //Reset Alarm
                    if (checkVMNew.Incident && checkVMNew.RunningState == VirtualMachineRunningState.running)
                    {
                        checkVMNew.Incident = false;
                    }
                    //Send Alarm
                    if (checkVMNew.CheckDeviceState && checkVMNew.RunningState != VirtualMachineRunningState.running && !checkVMNew.Incident)
                    {
                        await GlobalData.welretixRestClient.SendDeviceIncident(
                            "HyperV Warning (" + checkVMNew.DeviceName + ")",
                            checkVMNew.DeviceName + " is not Running!",
                            TicketCustomNotificationType.HyperV,
                            "",
                            checkVMNew.DeviceName);
                        // Neither setting nor clearing Incident sets Changes, so the flag reaches
                        // the database only when another change or init triggers the write.
                        checkVMNew.Incident = true;
                    }

                    //SnapShot Check
                    if (checkVMNew.SnapShots != null && hvitem.SnapShots != null)
                    {
                        // Only the number of snapshots is compared, so renaming one or swapping
                        // one for another is not a change. Differences in CpuCores, RAMSize or
                        // DeviceOS never set Changes either.
                        if (checkVMNew.SnapShots.Count() != hvitem.SnapShots.Count())
                        {
                            Changes = true;
                        }
                    }
                    else
                    {
                        // Both null counts as unchanged; a switch between null and a list counts
                        // as a change.
                        if ((checkVMNew.SnapShots == null && hvitem.SnapShots != null) || (checkVMNew.SnapShots != null && hvitem.SnapShots == null))
                        {
                            Changes = true;
                        }
                    }

                    // Monitoring settings carry over to the entry that replaces the stored one
                    hvitem.CheckDeviceState = checkVMNew.CheckDeviceState;
                    // The copy comes after the alarm logic above, so an Incident set or cleared in
                    // this pass carries into the replacing entry.
                    hvitem.Incident = checkVMNew.Incident;
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError($"Fehler beim Changes Check VMs HyperV: {ex}");
            return false;
        }

        if (Changes || init)
        {
            // The merge above only decides whether to persist; the stored list is replaced
            // wholesale by liveState, so Incident flags and other fields set on the old entries
            // are lost unless liveState carries them. A failed WMI query returns before this point.
            VirtualMachines = liveState;
            // The JSON is built synchronously inside WriteLiveStateToDataBase before its first
            // await, so it reflects the list just assigned even though the database call finishes
            // later.
            WriteLiveStateToDataBase();
            Changes = false;
        }

        return true;


    }

    /// <summary>
    /// Lists one VM's snapshots from Msvm_VirtualSystemSettingData through a local CIM session. A
    /// null GUID gives an empty list. On an exception the error is printed to the console and
    /// whatever was collected before it is returned.
    /// </summary>
    public List<VmSnapshot> GetVmSnapshots(string vmGuid)
    {
        List<VmSnapshot> vmSnapshots = new();
        if (vmGuid != null)
        {
            try
            {
                string scopePath = @"root\virtualization\v2";
                // CimSession.Create(null) connects to the local computer, and disposing the
                // session closes it after the scan.
                using (var session = CimSession.Create(null))
                {
                    string query = "SELECT * FROM Msvm_VirtualSystemSettingData";
                    var instances = session.QueryInstances(scopePath, "WQL", query);

                    foreach (var instance in instances)
                    {
                        // Überprüfen, ob dies ein Snapshot ist und die VM-GUID übereinstimmt
                        string? instanceId = instance.CimInstanceProperties["InstanceID"].Value?.ToString();
                        string? systemId = instance.CimInstanceProperties["VirtualSystemIdentifier"].Value?.ToString();

                        // Keeps settings whose VirtualSystemIdentifier contains the GUID but
                        // excludes those whose InstanceID contains it, which the code treats as
                        // the machine's own settings. Both checks are substring tests.
                        if (instanceId != null && systemId != null && systemId.Contains(vmGuid) && !instanceId.Contains(vmGuid))
                        {
                            string format = "dd.MM.yyyy HH:mm:ss"; // Format des Strings
                            VmSnapshot vmSnapshot = new();

                            string? elementName = instance.CimInstanceProperties["ElementName"].Value?.ToString();
                            object? creationValue = instance.CimInstanceProperties["CreationTime"].Value;
                            string? creationTime = creationValue?.ToString();


                            // A DateTime value is used as is. A string must match dd.MM.yyyy
                            // HH:mm:ss exactly, otherwise ParseExact throws and the catch ends the
                            // whole scan.
                            if (creationValue is DateTime creationDate)
                            {
                                vmSnapshot.CreationTime = creationDate;
                            }
                            else if (creationTime != null)
                            {
                                vmSnapshot.CreationTime = DateTime.ParseExact(creationTime, format, System.Globalization.CultureInfo.InvariantCulture);
                            }

                            // A snapshot without ElementName is dropped, even when its time was
                            // read.
                            if (elementName != null)
                            {
                                vmSnapshot.Name = elementName;
                                vmSnapshots.Add(vmSnapshot);
                            }
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fehler beim Abrufen der Snapshots: " + ex.Message);
            }
        }
        return vmSnapshots;
    }

    /// <summary>
    /// Must run before GetVms. It sets VirtualMachines from the stored list, or to an empty list
    /// when the connection returns null, so that GetVms(true) can carry over monitoring flags,
    /// alarm on machines that vanished in between, and always write the fresh state.
    /// </summary>
    public async Task<bool> InitVirtualMachineController()
    {
        _logger.LogInformation("InitHyperVController");

        VirtualMachines = new List<VirtualMachineDevice>();

        var dbLeader = await GlobalData.Connection.GetDeviceVirtualMachineControllerInfo();

        if (dbLeader != null)
        {
            VirtualMachines = dbLeader;
        }

        return await GetVms(true);
    }

    /// <summary>
    /// Same process steps as CheckpointVm, but runs Remove-VMSnapshot and logs failures through the
    /// logger.
    /// </summary>
    public bool RemoveCheckpointVm(string vmName, string snapShotName)
    {
        try
        {
            using (Process process = new Process())
            {
                process.StartInfo.FileName = "powershell.exe";
                process.StartInfo.Arguments = BuildPowerShellArguments($"Remove-VMSnapshot -VMName {QuotePowerShell(vmName)} -Name {QuotePowerShell(snapShotName)}");
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;

                process.Start();

                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();

                process.WaitForExit();

                if (process.ExitCode == 0)
                {
                    _logger.LogInformation($"Snapshot '{snapShotName}' für die VM '{vmName}' wurde erfolgreich gelöscht.");
                    return true;
                }
                else
                {
                    _logger.LogError("Fehler beim Löschen des Snapshots: " + error);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("RemoveCheckpointVm: " + ex.Message);
        }

        return false;
    }

    /// <summary>
    /// The name is passed as a bound parameter of a PSCommand rather than as script text, so it
    /// needs no quoting. Returns true whenever RunCommand does not throw; its result is not
    /// checked.
    /// </summary>
    public bool RestartVm(string vmName)
    {

        try
        {
            PSCommand restartCommand = new PSCommand().AddCommand("Restart-VM").AddParameter("Name", vmName);
            PowerShellTaskRunner.Instance.RunCommand<PSObject>(restartCommand);
        }
        catch (Exception ex)
        {
            _logger.LogError($"RestartVm ({vmName}): {ex}");

            return false;
        }

        return true;
    }

    /// <summary>
    /// Same process steps as CheckpointVm with Restore-VMSnapshot. VirtualMachines is not refreshed
    /// here; the next GetVms picks up any state change.
    /// </summary>
    public bool RestoreCheckpointVm(string vmName, string snapShotName)
    {
        try
        {
            using (Process process = new Process())
            {
                process.StartInfo.FileName = "powershell.exe";
                process.StartInfo.Arguments = BuildPowerShellArguments($"Restore-VMSnapshot -VMName {QuotePowerShell(vmName)} -Name {QuotePowerShell(snapShotName)}");
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.CreateNoWindow = true;

                process.Start();

                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();

                process.WaitForExit();

                if (process.ExitCode == 0)
                {
                    _logger.LogInformation($"Snapshot '{snapShotName}' für die VM '{vmName}' wurde erfolgreich wiederhergestellt.");
                    return true;
                }
                else
                {
                    _logger.LogError("Fehler beim Wiederherstellen des Snapshots: " + error);
                }
            }

        }
        catch (Exception ex)
        {
            _logger.LogError($"RestoreCheckpointVm: {ex}");
        }

        return false;
    }

    /// <summary>
    /// Requests state 32769, the same code MapRunningState reads back as saved. Returns false only
    /// when ChangeVmState throws; an unknown name or a non-zero WMI return value still gives true.
    /// </summary>
    public bool SaveVm(string vmName)
    {
        try
        {
            ChangeVmState(vmName, 32769);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"SaveVm ({vmName}): {ex}");

            return false;
        }

        return true;
    }

    /// <summary>
    /// Requests state 2, which MapRunningState reads as running; same true/false rule as SaveVm.
    /// </summary>
    public bool StartVm(string vmName)
    {
        try
        {
            ChangeVmState(vmName, 2);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"StartVm ({vmName}): {ex}");

            return false;
        }

        return true;
    }

    /// <summary>
    /// Requests state 3, which MapRunningState reads as off; same true/false rule as SaveVm.
    /// </summary>
    public bool StopVm(string vmName)
    {
        try
        {
            ChangeVmState(vmName, 3);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"StopVm ({vmName}): {ex}");

            return false;
        }

        return true;
    }

    /// <summary>
    /// Requests state 9, which has no case in MapRunningState; same true/false rule as SaveVm.
    /// </summary>
    public bool SuspendVm(string vmName)
    {
        try
        {
            ChangeVmState(vmName, 9);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"SuspendVm ({vmName}): {ex}");

            return false;
        }

        return true;
    }

    /// <summary>
    /// Does no check and always completes synchronously with true.
    /// </summary>
    public Task<bool> CheckForVirtualMachine()
    {
        _logger.LogInformation($"CheckForVirtualMachine wurde aufgerufen.");
        return Task.FromResult(true);
    }

    /// <summary>
    /// A Hyper-V machine's serial number here is its GUID (see GetVms), which is not set by the agent.
    /// </summary>
    public bool SetSerialnumberVm(string vmName)
    {
        _logger.LogInformation($"SetSerialnumberVm HyperV für VM: {vmName}");

        return true;
    }

    /// <summary>
    /// async void: callers cannot await it; the connection's call catches its own errors and
    /// returns false.
    /// </summary>
    public async void WriteLiveStateToDataBase()
    {
        // The DTO marks this device as having a Hyper-V controller and carries the full machine
        // list, AdditionalInfos and snapshots included, as JSON.
        InsertOrUpdateDeviceVirtualControllerInfoDto insertOrUpdateDeviceVirtualControllerInfoDto = new();

        insertOrUpdateDeviceVirtualControllerInfoDto.DeviceId = GlobalData.DeviceId;
        insertOrUpdateDeviceVirtualControllerInfoDto.HasVirtualDeviceController = true;
        insertOrUpdateDeviceVirtualControllerInfoDto.VirtualDeviceControllerType = VirtualDeviceControllerType.HyperV;

        // GetVms assigns the list right before calling, so on that path it is never null and the
        // JSON is always set.
        if (VirtualMachines != null)
        {
            insertOrUpdateDeviceVirtualControllerInfoDto.VirtualDeviceControllerInfoJson = JsonConvert.SerializeObject(VirtualMachines);
        }


        // The returned bool is discarded, so a failed write is not retried here, and GetVms has
        // already cleared Changes.
        await GlobalData.Connection.InsertOrUpdateDeviceVirtualControllerInfo(insertOrUpdateDeviceVirtualControllerInfoDto);
    }

}
