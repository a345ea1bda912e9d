/*
 * Record classes with explicit codes IN = 0x1 and ANY = 0xFF (255).
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.DNSModule.Dns.ResourceRecord
{
    public enum RecordClass
    {
        IN = 0x1,
        ANY = 0xFF
    }
}
