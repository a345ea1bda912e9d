using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary
{
    /// <summary>
    /// The physical disks of the device as HardDisc: from WMI on Windows, from lsblk on Linux.
    /// </summary>
    public static class HardDiscHelper
    {
        public static List<HardDisc> GethardDiscs()
        {
            return HardDisc.GethardDiscs();
        }

        /// <summary>
        /// A disk lsblk lists; a disk without serial number is known by its model.
        /// </summary>
        public static HardDisc FromLsblk(BlockDevice device)
        {
            return new HardDisc()
            {
                Model = device.model?.Trim(),
                SerialNumber = string.IsNullOrWhiteSpace(device.serial) ? device.model?.Trim() : device.serial.Trim()
            };
        }
    }
}
