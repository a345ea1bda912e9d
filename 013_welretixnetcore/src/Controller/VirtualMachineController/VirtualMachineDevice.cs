using welreTix.netcore.Data;
using System.Text.Json.Serialization;

namespace welreTix.netcore.Controller.VirtualMachineController
{
    public class VirtualMachineDevice
    {
        /// <summary>
        /// Filled from the id column of qm list and passed to qm commands.
        /// </summary>
        public string DeviceID { get; set; } //VmID <- UUID

        public string DeviceOS { get; set; }

        /// <summary>
        /// Incidents are sent only for VMs with this set. The value survives refreshes because
        /// GetVms copies it onto the new entries.
        /// </summary>
        public bool CheckDeviceState { get; set; } = false;
        /// <summary>
        /// VM Name
        /// </summary>
        public string DeviceName { get; set; }
        /// <summary>
        /// Serialnumber for DTK
        /// </summary>
        public string SerialNumber { get; set; }
        /// <summary>
        /// RAM in MB
        /// </summary>
        public string RAMSize { get; set; }
        /// <summary>
        /// Disk size in GB
        /// </summary>
        public string DiskSpace { get; set; }
        /// <summary>
        /// Number of logical processors
        /// </summary>
        public string CpuCores { get; set; }
        /// <summary>
        /// Used for Looping VM State --> to set Incident in Server
        /// </summary>
        [JsonIgnore]
        public bool Incident { get; set; }
        /// <summary>
        /// Additional Infos --> All CIDR of Network Interfaces --> Display PrimaryIp
        /// </summary>
        public string AdditionalInfos { get; set; }
        /// <summary>
        /// VM State Running Paused...
        /// </summary>
        public VirtualMachineRunningState RunningState { get; set; }
        /// <summary>
        /// Referenz Snapshot if VM is Started or Paused!
        /// </summary>
        public string ParentSnapshotName { get; set; }
        /// <summary>
        /// Parameterless constructor is used by the object initializers in ProxmoxController.
        /// </summary>
        public List<VmSnapshot> SnapShots { get; set; }
        public VirtualMachineDevice(){}
    }
}
