/*
 * Carries the hardware serials, CPU type, name and OS version of one device in a bulk
 * registration, with enum-typed hardware type and architecture.
 */
using welreTix.netcore.Enum;

namespace welreTix.netcore.Data
{
    public class NewBulkDeviceDto
    {
        public string CpuSerial { get; set; }
        public string CpuType { get; set; }
        public string HardDiskSerial { get; set; }
        public string MotherboardSerial { get; set; }
        public string Name { get; set; }
        public string OsVersion { get; set; }
        public string SerialNumber { get; set; }

        /// <summary>
        /// No constructor sets this, unlike in NewDeviceDto, so it starts at default(DeviceType).
        /// </summary>
        public DeviceType HardwareType { get; set; }
        public ArchitectureEnum Architecture { get; set; }
    }
}
