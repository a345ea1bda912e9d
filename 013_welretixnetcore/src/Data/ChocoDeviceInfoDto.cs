/*
 * Holds a device's package manager state: whether it is installed, its version, the current
 * source, and text lists of available, installed and outdated packages.
 */
using System;

namespace welreTix.netcore.Data
{
    public class ChocoDeviceInfoDto
    {
        public Guid    DeviceId { get; set; }
        public string ChocoVersion { get; set; }
        public bool ChocoInstalled { get; set; }
        public string CurrentSource { get; set; }
        public string CurrentSourcePackages { get; set; }
        public string InstalledPackages { get; set; }
        public string OutdatedPackages { get; set; }
    }
}
