using System.Collections.Generic;
using System.Management;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary
{
    /// <summary>
    /// A physical disk of the device, identified by its serial number (or model when it has none).
    /// </summary>
    public class HardDisc
    {
        public string Model { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// Reads the physical disks from Win32_DiskDrive.
        /// </summary>
        public static List<HardDisc> GethardDiscs()
        {
            var discs = new List<HardDisc>();
            using (var searcher = new ManagementObjectSearcher("SELECT Model, SerialNumber FROM Win32_DiskDrive"))
            {
                foreach (ManagementObject disc in searcher.Get())
                {
                    discs.Add(new HardDisc
                    {
                        Model = disc["Model"]?.ToString()?.Trim(),
                        SerialNumber = disc["SerialNumber"]?.ToString()?.Trim()
                    });
                }
            }
            return discs;
        }
    }
}
