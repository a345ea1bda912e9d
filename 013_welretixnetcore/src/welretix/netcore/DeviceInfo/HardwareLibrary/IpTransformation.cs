using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary
{
    /// <summary>
    /// Address helpers for watched devices and network scans: the host of a device link, its HTTP
    /// answer, the neighbour (ARP) table, and IPv4 subnet arithmetic.
    /// </summary>
    public static class IpTransformation
    {
        private static readonly HttpClient Http = new(new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
        })
        { Timeout = TimeSpan.FromSeconds(5) };

        private static readonly Regex MacPattern = new(@"([0-9a-fA-F]{2}[:-]){5}[0-9a-fA-F]{2}", RegexOptions.Compiled);

        /// <summary>
        /// The address of a link ("http://host:port/path", "host:port" or "host"); a name is
        /// resolved to its first IPv4 address. Null when there is none.
        /// </summary>
        public static IPAddress GetIPAddress(string link)
        {
            string host = GetHost(link);
            if (string.IsNullOrEmpty(host))
            {
                return null;
            }
            if (IPAddress.TryParse(host, out IPAddress ip))
            {
                return ip;
            }
            try
            {
                return Dns.GetHostAddresses(host).FirstOrDefault(y => y.AddressFamily == AddressFamily.InterNetwork);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The HTTP status a GET on the link answers (http:// when it has no scheme); 0 when nothing
        /// answers.
        /// </summary>
        public static HttpStatusCode GetCode(string link)
        {
            if (string.IsNullOrWhiteSpace(link))
            {
                return 0;
            }
            string url = link.Contains("://") ? link : "http://" + link;
            try
            {
                using HttpResponseMessage response = Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).Result;
                return response.StatusCode;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// The MAC the neighbour table holds for the address; null when it has none.
        /// </summary>
        public static string GetMacAddressFromIp(IPAddress ip)
        {
            if (ip == null)
            {
                return null;
            }
            return GetNeighbours().FirstOrDefault(y => y.Key.Equals(ip)).Value;
        }

        public static string GetMacAddress(string ip)
        {
            return IPAddress.TryParse(ip, out IPAddress address) ? GetMacAddressFromIp(address) : null;
        }

        /// <summary>
        /// The address in the neighbour table that has the MAC and lies in the network of
        /// ip/subnet (prefix length); null when there is none.
        /// </summary>
        public static string GetIpAdressFromMac(string ip, string mac, int subnet)
        {
            if (string.IsNullOrEmpty(mac) || !IPAddress.TryParse(ip, out IPAddress address))
            {
                return null;
            }
            string wanted = NormalizeMac(mac);
            uint mask = PrefixToMask(subnet);
            uint network = ToUInt(address) & mask;
            return GetNeighbours()
                .Where(y => y.Key.AddressFamily == AddressFamily.InterNetwork && (ToUInt(y.Key) & mask) == network && NormalizeMac(y.Value) == wanted)
                .Select(y => y.Key.ToString())
                .FirstOrDefault();
        }

        /// <summary>
        /// Prefix length of a mask given as "255.255.255.0" or as a number.
        /// </summary>
        public static int GetSubnetMasc(string mask)
        {
            if (string.IsNullOrWhiteSpace(mask))
            {
                return 0;
            }
            if (int.TryParse(mask.Trim().TrimStart('/'), out int prefix))
            {
                return prefix;
            }
            if (IPAddress.TryParse(mask, out IPAddress address))
            {
                uint bits = ToUInt(address);
                int count = 0;
                while ((bits & 0x80000000) != 0)
                {
                    count++;
                    bits <<= 1;
                }
                return count;
            }
            return 0;
        }

        /// <summary>
        /// The host addresses of the IPv4 network (without network and broadcast address from /30
        /// up); null for an IPv6 address or a prefix outside 0..32.
        /// </summary>
        public static List<IPAddress> GetAllAddressesFromSubnet(IPAddress ip, int prefix)
        {
            if (ip == null || ip.AddressFamily != AddressFamily.InterNetwork || prefix < 0 || prefix > 32)
            {
                return null;
            }
            uint mask = PrefixToMask(prefix);
            uint network = ToUInt(ip) & mask;
            uint broadcast = network | ~mask;
            uint first = prefix >= 31 ? network : network + 1;
            uint last = prefix >= 31 ? broadcast : broadcast - 1;
            List<IPAddress> addresses = new();
            for (ulong i = first; i <= last; i++)
            {
                addresses.Add(FromUInt((uint)i));
            }
            return addresses;
        }

        /// <summary>
        /// The IPv4 addresses of the ranges (each from StartAdress to EndAdress).
        /// </summary>
        public static List<IPAddress> GetIPAddresses(IPAddress ip, List<IpRange> ranges)
        {
            List<IPAddress> addresses = new();
            foreach (IpRange range in ranges ?? new List<IpRange>())
            {
                if (range?.StartAdress?.Length != 4 || range.EndAdress?.Length != 4)
                {
                    continue;
                }
                uint start = ToUInt(new IPAddress(range.StartAdress));
                uint end = ToUInt(new IPAddress(range.EndAdress));
                for (ulong i = start; i <= end; i++)
                {
                    addresses.Add(FromUInt((uint)i));
                }
            }
            return addresses;
        }

        private static string GetHost(string link)
        {
            if (string.IsNullOrWhiteSpace(link))
            {
                return null;
            }
            if (link.Contains("://"))
            {
                return Uri.TryCreate(link, UriKind.Absolute, out Uri uri) ? uri.Host.Trim('[', ']') : null;
            }
            string host = link.Split('/')[0];
            if (IPAddress.TryParse(host, out _))
            {
                return host;
            }
            return host.Split(':')[0];
        }

        /// <summary>
        /// The neighbour table: /proc/net/arp on Linux, "arp -a" elsewhere.
        /// </summary>
        private static List<KeyValuePair<IPAddress, string>> GetNeighbours()
        {
            List<KeyValuePair<IPAddress, string>> table = new();
            try
            {
                string text;
                if (OperatingSystem.IsLinux())
                {
                    text = File.ReadAllText("/proc/net/arp");
                }
                else
                {
                    using Process process = Process.Start(new ProcessStartInfo("arp", "-a") { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true });
                    text = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }
                foreach (string line in text.Split('\n'))
                {
                    Match mac = MacPattern.Match(line);
                    if (!mac.Success || mac.Value.Replace("-", ":") == "00:00:00:00:00:00")
                    {
                        continue;
                    }
                    string first = line.Split(new[] { ' ', '\t', '(', ')' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(y => IPAddress.TryParse(y, out _));
                    if (first != null)
                    {
                        table.Add(new KeyValuePair<IPAddress, string>(IPAddress.Parse(first), mac.Value));
                    }
                }
            }
            catch (Exception)
            {
            }
            return table;
        }

        private static string NormalizeMac(string mac) => mac?.Replace(":", "").Replace("-", "").ToUpperInvariant();

        private static uint PrefixToMask(int prefix) => prefix <= 0 ? 0 : prefix >= 32 ? uint.MaxValue : uint.MaxValue << (32 - prefix);

        private static uint ToUInt(IPAddress ip)
        {
            byte[] b = ip.GetAddressBytes();
            return b.Length != 4 ? 0 : (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        private static IPAddress FromUInt(uint value) => new(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
    }
}
