/*
 * Device records. DeviceDto holds the full inventory of one device, while the smaller classes
 * carry a change report, a power report and a power state entry. A DeviceDto can be built from a
 * NewDeviceDto, which copies only the identifying hardware data and leaves everything else at its
 * defaults.
 */
using System;
using System.Collections.Generic;
using welreTix.netcore.Enum;

namespace welreTix.netcore.Data
{
    public class DeviceDto
    {
        public string CpuSerial { get; set; }
        public string CpuType { get; set; }
        public long PhysicalRamSize { get; set; }
        public string HardDiskSerial { get; set; }
        public Guid? RemoteId { get; set; }
        public Guid ResellerId { get; set; }
        public string MandantId { get; set; }
        public Guid? CustomerId { get; set; }
        public Guid? CustomerGroupId { get; set; }
        public Guid DeviceId { get; set; }
        public string MotherboardSerial { get; set; }
        public string Name { get; set; }
        public string ShowName { get; set; }
        public string OsVersion { get; set; }
        public string OperatingSystem { get; set; }
        public Guid? LicenseId { get; set; }
        public string SerialNumber { get; set; }
        public DeviceType HardwareType { get; set; }
        public DateTime? WarrantyStart { get; set; }
        public DateTime? WarrantyEnd { get; set; }
        public List<DriveInformationDeviceDto> DriveInformation { get; set; }
        public ArchitectureEnum Architecture { get; set; }
        public List<AdapterDto> Adapters { get; set; }
        public List<BasicDeviceDto> BasicDevices { get; set; }
        public MonitoringSettingsDto MonitoringSettings { get; set; }
        public List<WebSiteAppDto> WebSites { get; set; }
        public List<ServiceDto> Service { get; set; }
        public string GALRINORClientPackageVersions { get; set; }
        /// <summary>
        /// These flags are nullable yet start as false, and the agent mode starts as the client
        /// mode, so a new object has concrete values here rather than null.
        /// </summary>
        public bool? IsGateway { get; set; } = false;
        public string UniqueDeviceAssignmentCode { get; set; }
        public string TempAssignmentCode { get; set; }
        public bool IsBaremetalDevice { get; set; }
        public AgentMode DeviceAgentMode { get; set; } = AgentMode.welreTix_client;
        public bool? IsEmergencyDevice { get; set; } = false;
        public bool? IsTimetrackingDevice { get; set; } = false;

        /// <summary>
        /// Copies the CPU, disk and motherboard identifiers, the name, OS version, serial number,
        /// hardware type and architecture; DeviceId is set to Guid.Empty, while RAM size, owner ids
        /// and all lists stay unset.
        /// </summary>
        public DeviceDto(NewDeviceDto device)
        {
            DeviceId = Guid.Empty;
            CpuSerial = device.CpuSerial;
            CpuType = device.CpuType;
            HardDiskSerial = device.HardDiskSerial;
            MotherboardSerial = device.MotherboardSerial;
            Name = device.Name;
            OsVersion = device.OsVersion;
            SerialNumber = device.SerialNumber;
            HardwareType = device.HardwareType;
            Architecture = device.Architecture;
        }

        /// <summary>
        /// Declaring the other constructor removes the implicit parameterless one; this restores it
        /// so that code such as object initializers can create DeviceDto with no arguments.
        /// </summary>
        public DeviceDto()
        {
        }
    }

    public class OldDeviceChangeInfoDto
    {
        public Guid DeviceId { get; set; }
        public string Name { get; set; }
        public ArchitectureEnum? Architecture { get; set; }
        public long PhysicalRamSize { get; set; }
        public List<DriveInformationDeviceDto> DriveInformation { get; set; }
        public List<UserNameDto> Users { get; set; }
        public string GALRINORClientPackageVersions { get; set; }
    }

    public class DevicePowerReportDto
    {
        public Guid DeviceId { get; set; }
        public string PowerReportHtml { get; set; }
        public DateTimeOffset ReportTimeStamp { get; set; }
        public PowerReporType PowerReporType { get; set; }
    }

    public class DeviceDtoWithPowerState
    {
        /// <summary>
        /// DeviceDto here is a Guid, not a DeviceDto object; State and TimeStamp are plain numbers,
        /// Critical starts false and EventNotice starts empty.
        /// </summary>
        public Guid DeviceDto { get; set; }
        public int State { get; set; }
        public long TimeStamp { get; set; }
        public string CurrentUser { get; set; }
        public string FullUser { get; set; }
        public bool Critical { get; set; } = false;
        public string EventNotice { get; set; } = "";

    }
}
