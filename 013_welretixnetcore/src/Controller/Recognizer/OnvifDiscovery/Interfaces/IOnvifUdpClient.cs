/*
 * Abstracts a UDP client that sends a probe tagged with a Guid to an endpoint, receives replies
 * one at a time, and closes.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller.Recognizer.OnvifDiscovery.Interfaces
{
    public interface IOnvifUdpClient
    {
        Task<int> SendProbeAsync(Guid messageId, IPEndPoint endPoint);

        Task<UdpReceiveResult> ReceiveAsync();

        void Close();
    }
}
