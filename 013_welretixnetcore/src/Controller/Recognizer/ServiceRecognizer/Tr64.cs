/*
 * Declares an address record holding an IP, an optional port and a MAC, along with the TR-64
 * discovery class whose Start is awaited by RecognizerFactory's SSDP step using the token passed
 * from there.
 */
using welreTix.netcore.Controller.UPNP;
using welreTix.netcore.Controller.UPNP.Base;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller.Recognizer.ServiceRecognizer
{
    struct TimeService
    {
        internal string IpAddress { get; set; }
        internal int? Port { get; set; }
        internal string MacAddress { get; set; }
    }

    internal class Tr64Discovery
    {
        /// <summary>
        /// Startup the search.
        /// </summary>
        public async Task<List<SsdpDevice>> Start(CancellationToken token)
        {
            UPNPDiscovery discovery = new UPNPDiscovery();
            return null;
        }
    }
}
