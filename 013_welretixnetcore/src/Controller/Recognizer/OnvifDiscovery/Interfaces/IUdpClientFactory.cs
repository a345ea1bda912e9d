/*
 * Creates IOnvifUdpClient instances, either one from a given endpoint or a whole sequence from a
 * call with no arguments.
 */
using System.Net;

namespace welreTix.netcore.Controller.Recognizer.OnvifDiscovery.Interfaces
{
    public interface IUdpClientFactory
    {
        IOnvifUdpClient CreateClient(IPEndPoint endpoint);

        IEnumerable<IOnvifUdpClient> CreateClientForeachInterface();
    }
}
