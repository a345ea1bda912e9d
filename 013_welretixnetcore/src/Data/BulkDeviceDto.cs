/*
 * Flat record of one device's identity and hardware: a Guid, several optional serial and
 * descriptive strings, and enums for hardware type and architecture.
 */
using System;

using welreTix.netcore.Enum;

using Newtonsoft.Json.Converters;

namespace welreTix.netcore.Data
{
    public class BulkDeviceDto
    {
        public Guid DeviceId { get; set; }
        public string? CpuSerial { get; set; }
        public string? CpuType { get; set; }
        public string? HardDiskSerial { get; set; }
        public string? MotherboardSerial { get; set; }
        public string? Name { get; set; }
        public string? OsVersion { get; set; }
        public string? SerialNumber { get; set; }
        public DeviceType HardwareType { get; set; }
        public ArchitectureEnum Architecture { get; set; }
        
    }
}
