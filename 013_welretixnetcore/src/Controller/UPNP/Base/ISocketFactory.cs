namespace welreTix.netcore.Controller.UPNP.Base
{
    /// <summary>
    /// Creates the UDP sockets used for SSDP communication.
    /// </summary>
    public interface ISocketFactory
    {
        /// <summary>
        /// Binds a plain UDP socket to localPort.
        /// </summary>
        IUdpSocket CreateUdpSocket(int localPort);

        /// <summary>
        /// multicastTimeToLive limits how many router hops each multicast packet may pass.
        /// </summary>
        IUdpSocket CreateUdpMulticastSocket(int multicastTimeToLive, int localPort);

        /// <summary>
        /// IP version used by the sockets this factory creates.
        /// </summary>
        DeviceNetworkType DeviceNetworkType { get; }
    }
}
