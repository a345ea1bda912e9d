/*
 * Records a device's chipset state under its own Guid and DeviceId. Credentials and
 * NewConfigurationMethod are nullable, so null means not supplied rather than empty or false.
 */
using welreTix.netcore.Enum;
using System;
using System.Text.Json.Serialization;

namespace welreTix.netcore.Data
{
    public class IntelvProDeviceConfigurationInfoDto
    {
        public Guid Id { get; set; }
        public Guid DeviceId { get; set; }
        public bool HasvProChipset { get; set; }
        public bool vProChipsetIsActive { get; set; }
        public string ChipsetInfo { get; set; }
        public byte[]? Credentials { get; set; }
        public bool? NewConfigurationMethod { get; set; }
    }
}
