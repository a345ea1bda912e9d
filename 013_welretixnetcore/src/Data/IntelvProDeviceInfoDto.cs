/*
 * Holds a device's chipset, firmware, driver and service status together with its network
 * settings. The plain bool flags read false until set. FirmwareVersion, the static addressing
 * strings and NewConfigurationMethod are nullable and may stay null.
 */
using welreTix.netcore.Enum;
using System;
using System.Text.Json.Serialization;

namespace welreTix.netcore.Data
{
    public class IntelvProDeviceInfoDto
    {
        public Guid Id { get; set; }
        public Guid DeviceId { get; set; }
        public bool HasvProChipset { get; set; }
        public bool vProChipsetIsActive { get; set; }
        public string ChipsetInfo { get; set; }
        public string? FirmwareVersion { get; set; }
        public bool TdtIsPossible { get; set; }
        public bool TdtIsActive { get; set; }
        public bool MeiDriverIsRunning { get; set; }
        public bool DsaServiceIsRunning { get; set; }
        public bool TdtIsBlocked { get; set; }
        /// <summary>
        /// AdminControlMode and UserControlMode are bool?, so each has three states: true, false,
        /// or null when no value was supplied.
        /// </summary>
        public bool? AdminControlMode { get; set; }
        public bool? UserControlMode { get; set; }
        public bool IsVirtualDevice { get; set; }
        public bool CanUseIntelDSA { get; set; }
        public bool DhcpMode { get; set; }
        public string? StaticIp { get; set; }
        public string? StandartGateway { get; set; }
        public string? SubNetMask { get; set; }
        public bool? NewConfigurationMethod { get; set; }


    }


}
