/*
 * Carries what a device sends when it registers: hardware serials, RAM, OS and agent details,
 * ownership ids and authentication hashes. The constructor presets HardwareType, and ToString
 * builds a multi-line text summary of the identifying fields only.
 */
using welreTix.netcore.Enum;
using System;

namespace welreTix.netcore.Data
{
    public class NewDeviceDto
    {
        /// <summary>
        /// Without this line, HardwareType would start at default(DeviceType); the public setter
        /// can still overwrite it afterwards.
        /// </summary>
        public NewDeviceDto()
        {
            HardwareType = DeviceType.Unassigned;
        }
        public string CpuSerial { get; set; }
        public Guid? LicenceId { get; set; }
        public string CpuType { get; set; }
        public string HardDiskSerial { get; set; }
        public string MotherboardSerial { get; set; }
        public long PhysicalRamSize { get; set; }
        public string PhysicalRamInfo { get; set; }
        public string Name { get; set; }
        public string OsVersion { get; set; }
        public string OperatingSystem { get; set; }
        public string PowershellVersion { get; set; }
        public string SerialNumber { get; set; }
        public string Manufacturer { get; set; }
        public string DeviceSerialId { get; set; }

        public DeviceType HardwareType { get; set; }

        public Guid ResellerId { get; set; }
        public Guid? CustomerGroupId { get; set; }
        public Guid? CustomerId { get; set; }
        public string MandantId { get; set; }
        public string NodeId { get; set; }

        public ArchitectureEnum Architecture { get;set; }

        public string GALRINORClientPackageVersions { get; set; }
        public string TempAssignmentCode { get; set; }
        /// <summary>
        /// Nullable, so null means no agent OS type was supplied.
        /// </summary>
        public AgentOsType? AgentOsType { get;set; }
        public string AuthHash { get; set; }
        public string NewAuthHash { get; set; }
        public string Model { get; set;}
        public AgentMode DeviceAgentMode { get; set; }
        public bool ExplicitDeviceTypeAssignment { get; set; }
        public bool AiReady { get; set; }
        /// <summary>
        /// Nullable string; null means no AVX information was reported.
        /// </summary>
        public string? CpuAvxInfo { get; set; }
        public string BiosInfo { get; set; }

        /// <summary>
        /// Only eight fields appear in the summary; ids, RAM, ownership and authentication hashes
        /// are left out.
        /// </summary>
        public override string ToString()
        {
             // The text starts with two newlines, and each field line ends in a newline. A null
             // property concatenates as an empty string, so a null Name gives the line
             // "DeviceName: " with nothing after it.
             return string.Empty + "\n\nDeviceName: " + Name + "\n" + 
                                   "OsVersion: " + OsVersion + "\n" +
                                   "SerialNumber: " + SerialNumber + "\n" +
                                   "CPUName: " + CpuType + "\n" +
                                   "CPUSerial: " + CpuSerial + "\n" +
                                   "HardDiscSerials: " + HardDiskSerial + "\n" +
                                   "MotherBoardSerial: " + MotherboardSerial + "\n" +
                                   "DeviceModel: " + Model + "\n";
        }
    }
}
