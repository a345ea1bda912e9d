using System;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// One driver, app or BIOS update offered by a vendor for this device, with its installed and
    /// upgrade state; UpgradeObject links an offered update to the installed entry it replaces.
    /// </summary>
    public class DeviceDriverUpdate
    {
        public string UpdateCategory { get; set; }
        public string UpdateName { get; set; }
        public string UpdateDescription { get; set; }
        public string UpdateDownloadUrl { get; set; }
        public string UpdateInfoUrl { get; set; }
        public string UpdateVersion { get; set; }
        public DateTime UpdateReleaseDate { get; set; }
        public DeviceUpdateType UpdateType { get; set; }
        public bool IsBiosUpdate { get; set; }
        public bool UpdateIsInstalled { get; set; }
        public bool UpdateIsUpgrade { get; set; }
        public DeviceDriverUpdate UpgradeObject { get; set; }
    }
}
