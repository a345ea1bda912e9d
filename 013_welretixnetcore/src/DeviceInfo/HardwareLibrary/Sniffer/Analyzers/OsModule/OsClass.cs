/*
 * Holds one Class line split on '|' into firmware, OS type, dot-split version and device type.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.OsModule
{
    public class OsClass
    {
        public string? Firmware { get; set; }
        public string OsType { get; set; }
        public string[] OsVersion { get; set; }
        public string? DeviceType { get; set; }
    }
}
