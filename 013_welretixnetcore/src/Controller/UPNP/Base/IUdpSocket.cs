namespace welreTix.netcore.Controller.UPNP.Base
{
    /// <summary>
    /// A UDP socket that can send and receive data.
    /// </summary>
    public interface IUdpSocket : IDisposable
    {
        /// <summary>
        /// Completes when one datagram arrives.
        /// </summary>
        Task<ReceivedUdpData> ReceiveAsync();

        /// <summary>
        /// Sends a single datagram with no delivery guarantee, as is normal for UDP.
        /// </summary>
        void SendTo(byte[] messageData, UdpEndPoint endPoint);
    }
}
