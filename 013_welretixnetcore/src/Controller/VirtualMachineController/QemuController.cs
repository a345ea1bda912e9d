using welreTix.netcore;
using welreTix.netcore.Data;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Diagnostics;

namespace welreTix.netcore.Controller.VirtualMachineController
{
    /// <summary>
    /// Provides functionality for managing and interacting with QEMU virtual machines.
    /// </summary>
    public class QemuController : IVirtualMachineController
    {
        private readonly ILogger<object> _logger;

        /// <summary>
        /// Represents a list of virtual machine devices managed by the controller.
        /// </summary>
        /// <remarks>This property provides access to the collection of virtual machine devices that the
        /// controller can interact with. The list is typically populated during initialization or updated as virtual
        /// machines are added, removed, or modified.</remarks>
        public List<VirtualMachineDevice> VirtualMachines { get; set; }

        /// <summary>
        /// Indicates whether the data has been changed since the last save operation.
        /// </summary>
        public bool Changes { get; set; } = false;


        /// <summary>
        /// Initializes a new instance of the <see cref="QemuController"/> class.
        /// </summary>
        /// <param name="logger">An <see cref="ILogger{T}"/> instance used to log information and errors related to the QEMU controller
        /// operations.</param>
        public QemuController(ILogger<object> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Executes a command in the bash shell.
        /// </summary>
        /// <param name="command">The command to execute in the terminal.</param>
        /// <returns>The result of the command execution, including any output or error messages.</returns>
        private string ExecuteCommand(string command)
        {
            _logger.LogInformation($"QEMU ExecuteCommand: {command}");
            Console.WriteLine($"QEMU ExecuteCommand: {command}");

            // Bash runs the command string given to "-c" directly, so callers must quote any value
            // they pass in, using QuoteArgument; nothing else here escapes input.
            var processStartInfo = new ProcessStartInfo
            {
                FileName = "/bin/bash",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            // ArgumentList passes "-c" and the command as separate arguments to bash, so the
            // command string reaches bash unchanged and is not split by .NET.
            processStartInfo.ArgumentList.Add("-c");
            processStartInfo.ArgumentList.Add(command);

            try
            {
                using (var process = new Process { StartInfo = processStartInfo })
                {
                    process.Start();
                    // Standard output is read in full before standard error. If the child fills
                    // the error pipe while this read is still waiting, both processes can block.
                    string stdOut = process.StandardOutput.ReadToEnd();
                    string stdErr = process.StandardError.ReadToEnd();
                    process.WaitForExit();

                    _logger.LogInformation($"Output: {stdOut} Error: {stdErr}");

                    // Any text at all on standard error counts as failure, even when the exit code
                    // is 0 and the output is usable. Callers only check for "ERROR" in the result.
                    if (!string.IsNullOrEmpty(stdErr))
                        return $"ERROR QEMU Command: {stdErr}";

                    // A non-zero exit with empty standard error is reported by its exit code
                    // alone, so the output is lost.
                    if (process.ExitCode != 0)
                        return $"ERROR ExitCode: {process.ExitCode}";

                    return stdOut;
                }
            }
            catch (Exception ex)
            {
                // Exceptions become an "ERROR" string, not a throw. Every caller must therefore
                // check the returned text.
                return $"ERROR {ex}";
            }

        }

        /// <summary>
        /// Quotes a value so that the shell passes it to the command as a single literal argument.
        /// </summary>
        /// <param name="value">The value to quote.</param>
        /// <returns>The quoted value.</returns>
        private static string QuoteArgument(string value)
        {
            // Wraps the value in single quotes and turns each inner quote into '\'' (close,
            // escaped quote, reopen). For example, a'b becomes 'a'\''b'. A null value becomes ''.
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Retrieves the list of virtual machines from QEMU and updates the internal VM list.
        /// </summary>
        /// <returns>True if the operation is successful; otherwise, false.</returns>
        public async Task<bool> GetVms(bool init = false)
        {
            List<VirtualMachineDevice> qemuList = new List<VirtualMachineDevice>();

            try
            {
                // Execute the QEMU command to list all available VMs and their status.
                var output = ExecuteCommand($"virsh list --all");
                // RemoveEmptyEntries drops blank lines. The loop below still assumes that the
                // first two remaining lines are the header and the separator row.
                var machines = output.Split('\n', StringSplitOptions.RemoveEmptyEntries);

                // Parse and enrich retrieved VM data.
                for (int i = 2; i < machines.Length; i++)
                {
                    // Columns are split on runs of spaces, so multi-word states such as "shut off"
                    // yield only "shut" in parts[2]. Names containing spaces would also shift the
                    // columns.
                    var parts = machines[i].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    // Shorter rows are skipped silently. A failed Enum.Parse in this block throws
                    // instead, which aborts the whole refresh and returns false before the local
                    // list is touched.
                    if (parts.Length >= 3)
                    {
                        // Create a VirtualMachineDevice object with the retrieved values.
                        var vm = new VirtualMachineDevice
                        {
                            DeviceID = parts[0],
                            DeviceName = parts[1],
                            RunningState = (VirtualMachineRunningState)System.Enum.Parse(typeof(VirtualMachineRunningState), parts[2])
                        };

                        qemuList.Add(vm);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Fehler beim Abrufen der VMs von QEMU: {ex.ToString()}");
                return false;
            }

            // VirtualMachines must already be set, as done by InitVirtualMachineController. If it
            // is null, the comparison throws and is reported as a failure.
            try
            {
              
                // Update internal VM list by comparing retrieved devices.  
                // Check the internal list to determine if each virtual machine has been removed.
                for (int i = VirtualMachines.Count() - 1; i >= 0; i--)
                {
                    // Remove virtual machines that are no longer found.
                    var vm = qemuList.FirstOrDefault(x => x.DeviceName == VirtualMachines[i].DeviceName);

                    // The loop runs backwards so that RemoveAt does not shift the indexes of
                    // entries not yet checked.
                    if (vm == null)
                    {
                        VirtualMachines.RemoveAt(i);
                        Changes = true;
                    }
                }

                // Check the retrieved virtual machines to determine if they are new or updated.
                foreach (var vm in qemuList)
                {
                    // Add new virtual machines.
                    var vmItem = VirtualMachines.FirstOrDefault(x => x.DeviceName == vm.DeviceName);

                    // An entry that is already in the list keeps its old DeviceID. Only
                    // RunningState is copied over.
                    if (vmItem == null)
                    {
                        VirtualMachines.Add(vm);
                        Changes = true;
                    }
                    else
                    { 
                        // Update existing virtual machines.
                        if (vm.RunningState != vmItem.RunningState)
                        {
                            vmItem.RunningState = vm.RunningState;
                            Changes = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Fehler beim Vergleichen und Aktualisieren der VM-Status: {ex.ToString()}");
                return false;
            }

            // Write the live state to the database and reset the change flag after changes have been detected.
            if (Changes || init)
            {
                WriteLiveStateToDataBase();
                Changes = false;
            }

            return true;
        }

        /// <summary>
        /// Starts a virtual machine identified by the specified name.
        /// </summary>
        /// <remarks>This method initiates the VM using the QEMU hypervisor. It logs the result of the
        /// operation and indicates success or failure.</remarks>
        /// <param name="vmName">The name of the virtual machine to start.</param>
        /// <returns><c>true</c> if the virtual machine was started successfully; otherwise, <c>false</c>.</returns>
        public bool StartVm(string vmName)
        {
            string result = ExecuteCommand($"virsh start {QuoteArgument(vmName)}");
            _logger.LogInformation($"StartVm QEMU: {result}");

            // Success means only that the result text does not contain "ERROR". Output that
            // happens to contain that word, such as a machine name, also counts as failure.
            return !result.Contains("ERROR");
        }

        /// <summary>
        /// Stops the specified virtual machine.
        /// </summary>
        /// <remarks>This method executes a QEMU command to stop the specified virtual machine. Ensure that
        /// the VM name is valid and that the QEMU controller has the necessary permissions to perform the
        /// operation.</remarks>
        /// <param name="vmName">The name of the virtual machine to stop. This value cannot be null or empty.</param>
        /// <returns>true if the virtual machine was stopped successfully; otherwise, false.</returns>
        public bool StopVm(string vmName)
        {
            var result = ExecuteCommand($"virsh shutdown {QuoteArgument(vmName)}");
            _logger.LogInformation($"StopVm QEMU: {result}");

            return !result.Contains("ERROR");
        }

        /// <summary>
        /// Suspends a virtual machine.
        /// </summary>
        /// <remarks>This method executes a QEMU command to suspend the specified virtual machine. The
        /// success of the operation depends on the existence of the VM and the permissions of the calling
        /// process.</remarks>
        /// <param name="vmName">The name of the virtual machine to suspend. This parameter cannot be null or empty.</param>
        /// <returns>true if the virtual machine was successfully suspended; otherwise, false.</returns>
        public bool SuspendVm(string vmName)
        {
            var result = ExecuteCommand($"virsh suspend {QuoteArgument(vmName)}");
            _logger.LogInformation($"SuspendVm QEMU: {result}");

            return !result.Contains("ERROR");
        }

        /// <summary>
        /// Saves the state of the specified virtual machine.
        /// </summary>
        /// <remarks>This method executes a QEMU command to save the state of the specified virtual
        /// machine. Ensure that the virtual machine name is valid and that the QEMU controller has the necessary
        /// permissions to perform the operation.</remarks>
        /// <param name="vmName">The name of the virtual machine to save. This parameter cannot be null or empty.</param>
        /// <returns>true if the virtual machine state was successfully saved; otherwise, false.</returns>
        public bool SaveVm(string vmName)
        {
            // The save file name is the machine name plus ".sav". It is given as a relative path
            // to virsh, so where the file ends up depends on how virsh resolves it.
            var result = ExecuteCommand($"virsh save {QuoteArgument(vmName)} {QuoteArgument(vmName + ".sav")}");
            _logger.LogInformation($"SaveVm QEMU: {result}");

            return !result.Contains("ERROR");
        }

        /// <summary>
        /// Restarts the specified virtual machine.
        /// </summary>
        /// <remarks>This method sends a QEMU command to restart the specified virtual machine. Ensure that
        /// the VM name is valid and that the QEMU controller has the necessary permissions to perform the
        /// operation.</remarks>
        /// <param name="vmName">The name of the virtual machine to restart. This value cannot be null or empty.</param>
        /// <returns>true if the virtual machine was successfully restarted; otherwise, false.</returns>
        public bool RestartVm(string vmName)
        {
            var result = ExecuteCommand($"virsh reboot {QuoteArgument(vmName)}");
            _logger.LogInformation($"RestartVm QEMU: {result}");

            return !result.Contains("ERROR");
        }

        /// <summary>
        /// Creates a checkpoint (snapshot) of the specified virtual machine with the given name.
        /// </summary>
        /// <remarks>This method creates a snapshot of the specified virtual machine using the QEMU
        /// hypervisor. The checkpoint can be used to restore the VM to its current state at a later time. Ensure that
        /// the VM is in a valid state for snapshot creation before calling this method.</remarks>
        /// <param name="vmName">The name of the virtual machine to create a checkpoint for.</param>
        /// <param name="snapShotName">The name to assign to the checkpoint.</param>
        /// <returns>True if the checkpoint was successfully created; otherwise, false.</returns>
        public bool CheckpointVm(string vmName, string snapShotName)
        {
            string result = ExecuteCommand($"virsh snapshot-create-as {QuoteArgument(vmName)} {QuoteArgument(snapShotName)}");
            _logger.LogInformation($"CheckpointVm QEMU: {result}");  

            return !result.Contains("ERROR");
        }

        /// <summary>
        /// Retrieves the list of virtual machine snapshots for the specified virtual machine.
        /// </summary>
        /// <param name="vmName">The name of the virtual machine whose snapshots are to be retrieved.</param>
        /// <returns>A list of <see cref="VmSnapshot"/> objects representing the snapshots of the specified virtual machine.</returns>
        public List<VmSnapshot> GetVmSnapshots(string vmName)
        {
            List<VmSnapshot> retList = new List<VmSnapshot>();

            // A failed command returns an "ERROR ..." string. That string is then parsed below as
            // if it were a listing.
            string result = ExecuteCommand($"virsh snapshot-list {QuoteArgument(vmName)}");
            _logger.LogInformation($"GetVmSnapshots: {result}");


            try
            {
                // Split the result into lines and parse each snapshot entry
                string[] resultLines = result.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);


                foreach (var line in resultLines)
                {
                
                    // Skips the header row, which starts with "Name" after its indent, and the separator row of
                    // dashes.
                    if (!line.TrimStart().StartsWith("Name") && !string.IsNullOrWhiteSpace(line) && !line.Trim().All(c => c == '-'))
                    {
                        var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        // Create a VmSnapshot object with the parsed values
                        if (parts.Length >= 1)
                        {
                            // CreationTime is the moment of parsing, not the snapshot's real
                            // creation time. The listing's date columns are ignored.
                            VmSnapshot snap = new VmSnapshot
                            {
                                Name = parts[0],
                                CreationTime = DateTime.Now
                            };
                            retList.Add(snap);
                        }
                    }

                }



            }
            catch (Exception ex)
            {
                _logger.LogInformation($"Fehler beim Abrufen der Snapshots: {ex}");
            }
            return retList;
        }


        /// <summary>
        /// Restores a virtual machine to a previously saved snapshot (checkpoint).
        /// </summary>
        /// <param name="vmName">The name of the virtual machine to restore.</param>
        /// <param name="snapShotName">The name of the snapshot to which the virtual machine should be restored.</param>
        /// <returns>
        /// <c>true</c> if the operation was successful; otherwise, <c>false</c>.
        /// </returns>
        public bool RestoreCheckpointVm(string vmName, string snapShotName)
        {
            string result = ExecuteCommand($"virsh snapshot-revert {QuoteArgument(vmName)} {QuoteArgument(snapShotName)}");
            _logger.LogInformation($"RestoreCheckpointVm QEMU: {result}");  

            return !result.Contains("ERROR");
        }

        /// <summary>
        /// Removes a specific checkpoint (snapshot) from the specified virtual machine.
        /// </summary>
        /// <param name="vmName">The name of the virtual machine.</param>
        /// <param name="snapShotName">The name of the snapshot to be removed.</param>
        /// <returns>
        /// <c>true</c> if the checkpoint was successfully removed; otherwise, <c>false</c>.
        /// </returns>
        public bool RemoveCheckpointVm(string vmName, string snapShotName)
        {
            // The snapshot name goes after --snapshotname, and the machine name is the first
            // positional argument.
            string result = ExecuteCommand($"virsh snapshot-delete {QuoteArgument(vmName)} --snapshotname {QuoteArgument(snapShotName)}");
            _logger.LogInformation($"RemoveCheckpointVm QEMU: {result}");  

            return !result.Contains("ERROR");
        }

        /// <summary>
        /// Sets the serial number for the specified virtual machine.
        /// </summary>
        /// <param name="vmName">The name of the virtual machine for which to set the serial number.</param>
        /// <returns>
        /// <c>true</c> if the serial number was successfully set; otherwise, <c>false</c>.
        /// </returns>
        public bool SetSerialnumberVm(string vmName)
        {
            _logger.LogInformation($"SetSerialnumberVm QEMU für VM: {vmName}");

            return true;
        }

        /// <summary>
        /// Writes the current live virtual machine states to the database.
        /// </summary>
        public async void WriteLiveStateToDataBase()
        {
            // Update the virtual machine states in the database to reflect their current status.
            InsertOrUpdateDeviceVirtualControllerInfoDto ret = new InsertOrUpdateDeviceVirtualControllerInfoDto();
            ret.DeviceId = GlobalData.DeviceId;
            ret.HasVirtualDeviceController = true;
            ret.VirtualDeviceControllerType = VirtualDeviceControllerType.QEMU;
            // When VirtualMachines is null, the JSON field is left at its default and the call is
            // still sent.
            if (VirtualMachines != null) ret.VirtualDeviceControllerInfoJson = JsonConvert.SerializeObject(VirtualMachines);
            // This is an async void method, so exceptions from this call cannot be awaited or
            // caught by the caller.
            await GlobalData.Connection.InsertOrUpdateDeviceVirtualControllerInfo(ret);


        }

        /// <summary>
        /// Loads the stored virtual machine list and refreshes it with the current state from QEMU.
        /// </summary>
        /// <returns>True if the operation was successful; otherwise, false.</returns>
        public async Task<bool> InitVirtualMachineController()
        {
            _logger.LogInformation($"InitQemuController");

            // Starting with an empty list means that GetVms can always run, even when nothing is
            // stored.
            VirtualMachines = new List<VirtualMachineDevice>();
            // Retrieve the stored virtual machine list.

            List<VirtualMachineDevice> ret = await GlobalData.Connection.GetDeviceVirtualMachineControllerInfo();
            if (ret != null)
            {
                VirtualMachines = ret;
            }


            // The init flag goes to GetVms so the stored list is reconciled with the live listing
            // right away.
            return await GetVms(true);
        }

        public Task<bool> CheckForVirtualMachine()
        {
            _logger.LogInformation($"CheckForVirtualMachine wurde aufgerufen.");
            return Task.FromResult(true);
        }
    }

}
