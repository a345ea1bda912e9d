using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder.Srv;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers
{
    /// <summary>
    /// Interface for the netspi index module
    /// </summary>
    public interface IModule : IDisposable
    {
        /// <summary>
        /// Module service name
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Event is occured when the minig module detect internet service or service signature for local service (DNS, DHCP, NetBios)
        /// </summary>
        event EventHandler<object> ParsedItemDetected;
        /// <summary>
        /// Analyzes udpPacket
        /// </summary>
        /// <param name="udpPacket"> 
        /// Raw packet to analyze 
        /// </param>
        void Analyze(UdpPacket udpPacket);
        /// <summary>
        /// Analyzes TCP packet
        /// </summary>
        /// <param name="tcpPacket">
        /// Raw packet to analyze
        /// </param>
        void Analyze(TcpPacket tcpPacket);
        /// <summary>
        /// Analyzes TCP session
        /// </summary>
        /// <param name="tcpSession">
        /// Raw session to analyze
        /// </param>
        void Analyze(TcpSession tcpSession);
        /// <summary>
        /// Analyzes UDP session
        /// </summary>
        /// <param name="udpStream">
        /// Raw session to analyze
        /// </param>
        void Analyze(UdpStream udpStream);
        /// <summary>
        /// Send packages, flushes buffers
        /// </summary>
        void Flash();
        /// <summary>
        /// Reteurns module to default state
        /// </summary>
        void Restart();
    }
}
