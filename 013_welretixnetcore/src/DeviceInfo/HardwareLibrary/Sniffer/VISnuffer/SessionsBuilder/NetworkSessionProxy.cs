using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder.Srv;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder
{
    /// <summary>A session's endpoints and traffic, with the packets it is made of.</summary>
    public abstract class NetworkSessionProxy<T> : INetworkSessionProxy<T> where T : INetworkPacket
    {
        public string SourceIp { get; set; }
        public string DestinationIp { get; set; }
        public int SentData { get; set; }
        public int ReceivedData { get; set; }
        public int SourcePort { get; set; }
        public int DestinationPort { get; set; }

        public abstract List<T> Packets { get; set; }
    }
}
