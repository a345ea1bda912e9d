using System;
using System.Net;
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Address arithmetic on the adapters the backend reports for a device.
    /// </summary>
    public class NetworkController
    {
        /// <summary>
        /// The broadcast address of the adapter's IPv4 network (mask as "255.255.255.0" or as
        /// prefix length); the limited broadcast when the adapter has none.
        /// </summary>
        public IPAddress GetBroadcastAddress(AdapterDto adapter)
        {
            if (adapter == null || !IPAddress.TryParse(adapter.IpAddress, out IPAddress ip) || ip.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
            {
                return IPAddress.Broadcast;
            }

            byte[] mask;
            if (IPAddress.TryParse(adapter.Masc, out IPAddress maskAddress) && adapter.Masc.Contains('.'))
            {
                mask = maskAddress.GetAddressBytes();
            }
            else if (int.TryParse(adapter.Masc, out int prefix) && prefix >= 0 && prefix <= 32)
            {
                uint bits = prefix == 0 ? 0 : uint.MaxValue << (32 - prefix);
                mask = new[] { (byte)(bits >> 24), (byte)(bits >> 16), (byte)(bits >> 8), (byte)bits };
            }
            else
            {
                return IPAddress.Broadcast;
            }

            byte[] address = ip.GetAddressBytes();
            byte[] broadcast = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                broadcast[i] = (byte)(address[i] | ~mask[i]);
            }
            return new IPAddress(broadcast);
        }
    }
}
