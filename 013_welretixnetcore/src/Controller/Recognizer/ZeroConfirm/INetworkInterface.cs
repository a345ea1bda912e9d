using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;
using System.Net.NetworkInformation;

using System.Threading;

namespace welreTix.netcore.Controller.Recognizer.ZeroConfirm
{
    /// <summary>
    /// Sends zeroconf requests and listens for replies on the network interfaces it is given.
    /// </summary>
    interface INetworkInterface
    {
        /// <summary>
        /// Writes the given request to all <see cref="Ipv4Interfaces"/> over the <see cref="MulticastPort"/>.
        /// Waits for <paramref name="scanTime"/> for multiple <see cref="IPEndPoint"/>s (hosts) to send their answers.
        /// </summary>
        /// <param name="requestBytes">The request that is written to the network interface.</param>
        /// <param name="scanTime">The time that the network interface should wait for hosts responding with their information.</param>
        /// <param name="retries">The number of times to request services in addition to sending the first request.</param>
        /// <param name="retryDelayMilliseconds">The amount of time in milliseconds to wait between each request.</param>
        /// <param name="onResponse">Callback to immediately return responses.</param>
        /// <param name="cancellationToken">A token to cancel the operation.</param>
        /// <exception cref="SocketException">Could not setup the network interface: {Error}.</exception>
        /// <exception cref="TimeoutException">The requests timed out: {Error}.</exception>
        Task NetworkRequestAsync(byte[] requestBytes, TimeSpan scanTime, int retries, int retryDelayMilliseconds, Action<IPAddress, byte[]> onResponse, CancellationToken cancellationToken, IEnumerable<NetworkInterface> netInterfacesToSendRequestOn);

        /// <summary>
        /// Continuously listens until cancellationToken triggered.
        /// </summary>
        Task ListenForAnnouncementsAsync(Action<AdapterInformation, string, byte[]> callback, CancellationToken cancellationToken);
    }
}
