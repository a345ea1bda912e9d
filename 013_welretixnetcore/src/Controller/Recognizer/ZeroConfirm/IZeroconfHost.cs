using System.Collections.Generic;
using System.Net;

namespace welreTix.netcore.Controller.Recognizer.ZeroConfirm
{
    /// <summary>
    /// The host details.
    /// </summary>
    public interface IZeroconfHost
    {
        /// <summary>
        /// Device name.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// A unique identifier for the device.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// The network interface IP address that was used when the host refreshed itself.
        /// </summary>
        string IPAddress { get; }

        /// <summary>
        /// The network interface IP addresses contained in A and AAAA records.
        /// </summary>
        IReadOnlyList<string> IPAddresses { get; }

        /// <summary>
        /// The services the host is creating.
        /// </summary>
        IReadOnlyDictionary<string, IService> Services { get; }
    }
}
