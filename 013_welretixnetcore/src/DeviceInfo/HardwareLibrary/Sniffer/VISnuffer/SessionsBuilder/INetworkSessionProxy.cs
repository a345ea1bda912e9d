using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder.Srv;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder
{
    /// <summary>
    /// Interface for transmission layer and application
    /// </summary>
    public interface INetworkSessionProxy<out T> where T : INetworkPacket
    {
        /// <summary>
        /// Source IP address
        /// </summary>
        string SourceIp { get; set; }
        /// <summary>
        /// Destination IP address
        /// </summary>
        string DestinationIp { get; set; }
        /// <summary>
        /// Total size of packets that sending during the session
        /// </summary>
        int SentData { get; set; }
        /// <summary>
        /// Total size of packets that receiving during the session
        /// </summary>
        int ReceivedData { get; set; }
        /// <summary>
        /// Source port
        /// </summary>
        int SourcePort { get; set; }
        /// <summary>
        /// Destination port
        /// </summary>
        int DestinationPort {  get; set; }
    }
}
