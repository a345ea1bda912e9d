/*
 * Carries changed device data (name, drives, architecture, memory, users, package versions, agent
 * mode, PowerShell and BIOS text) and, separately, a device's Windows update state as JSON strings
 * per category with the time of the last check.
 */
using System;
using System.Collections.Generic;
using welreTix.netcore.Enum;

namespace welreTix.netcore.Data
{
    public class DeviceUpdateModel
    {
        public Guid DeviceId { get; set; }
        public string Name { get; set; }
        public List<DriveInformationDeviceDto> Driver { get; set; }
        /// <summary>
        /// Architecture, PhysicalMemory and DeviceAgentMode are nullable, so a sender can leave
        /// them unset instead of sending a default.
        /// </summary>
        public ArchitectureEnum? Architecture { get; set; }
        public long? PhysicalMemory { get; set; }
        public List<UserNameDto> UserNames { get; set; }
        public string GALRINORClientPackageVersions { get; set; }
        public AgentMode? DeviceAgentMode { get; set; }

        public string PowershellVersion { get; set; }

        public string BiosInfo { get; set; }
    }

    public class DeviceWindowsUpdateInfo
    {
        public Guid DeviceId { get; set; }
        public string InstalledUpdatesJson { get; set; }
        public string NotInstalledUpdatesJson { get; set; }
        public string BlacklistedUpdatesJson { get; set; }
        public string RecurringUpdatesJson { get; set; }
        public string OptionalUpdatesJson { get; set; }
        public DateTimeOffset LastUpdateCheck { get; set; }
        public string Windows11UpdateCheckJson { get; set; }
        public bool Windows11UpdateCheck { get; set; }
        public PendingWindowsUpdateDeploymentData PendingWindowsUpdateDeployment { get; set; }
    }
}
