/*
 * Resource record entry exposing time to live as a TimeSpan, a data length and raw data bytes.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.DNSModule.Dns.ResourceRecord
{
    public interface IResourceRecord : IMessageEntry
    {
        TimeSpan TimeToLive { get; }
        int DataLength { get; }
        byte[] Data { get; }
    }
}
