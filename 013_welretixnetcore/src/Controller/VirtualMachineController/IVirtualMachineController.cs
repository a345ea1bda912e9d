/*
 * Declares a virtual machine controller that keeps a settable list of VirtualMachineDevice entries
 * and a Changes flag, has async init and lookup calls returning bool, and controls machines by
 * name: start, stop, suspend, save, restart, serial number, and checkpoints that can be created,
 * listed, restored and removed.
 */
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller.VirtualMachineController
{
    public interface IVirtualMachineController
    {
        List<VirtualMachineDevice> VirtualMachines { get; set; }

        bool Changes { get; set; }

        void WriteLiveStateToDataBase();

        Task<bool> InitVirtualMachineController();

        Task<bool> CheckForVirtualMachine();

        Task<bool> GetVms(bool init = false);

        bool StartVm(string vmName);

        bool StopVm(string vmName);

        bool SuspendVm(string vmName);

        bool SaveVm(string vmName);

        bool RestartVm(string vmName);

        bool CheckpointVm(string vmName, string snapShotName);

        List<VmSnapshot> GetVmSnapshots(string vmName);

        bool RestoreCheckpointVm(string vmName, string snapShotName);

        bool RemoveCheckpointVm(string vmName, string snapShotName);

        bool SetSerialnumberVm(string vmName);
    }

    /// <summary>
    /// Members are lowercase; unknown is last, at value 5.
    /// </summary>
    public enum VirtualMachineRunningState
    {
        running,
        paused,
        off,
        saved,
        suspended,
        unknown

    }

    /// <summary>
    /// None is value 0, the default when no hypervisor type is set.
    /// </summary>
    public enum VirtualDeviceControllerType
    {
        None,
        HyperV,
        Proxmox,
        QEMU
    }
    
}
