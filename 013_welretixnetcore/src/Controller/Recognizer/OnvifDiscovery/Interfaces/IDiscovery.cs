/*
 * Declares two Discover overloads taking a timeout and optional cancellation token: one reports
 * each DiscoveryDevice to a callback, the other returns them all.
 */
using welreTix.netcore.Controller.Recognizer.OnvifDiscovery.Models;

namespace welreTix.netcore.Controller.Recognizer.OnvifDiscovery.Interfaces
{
    public interface IDiscovery
    {
        Task Discover(int timeout, Action<DiscoveryDevice> onDeviceDiscovered, CancellationToken cancellationToken = default);

        Task<IEnumerable<DiscoveryDevice>> Discover(int timeout, CancellationToken cancellationToken = default);
    }
}
