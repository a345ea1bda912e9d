using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary
{
    /// <summary>
    /// A host that answered a ping sweep: its address, the reply's TTL, and (from the neighbour table
    /// after the ping) its MAC and vendor; with withName its DNS name, with withPorts its open ports.
    /// </summary>
    public class IPScanner
    {
        private static readonly int[] _ports = { 22, 80, 443, 3389 };

        public string IPAddress { get; set; }
        public string Name { get; set; }
        public int TTL { get; set; }
        public string MacAddress { get; set; }
        public string Vendor { get; set; }
        public List<int> Ports { get; set; }

        /// <summary>The host name DNS gives the address, or null.</summary>
        public static string GetDnsName(string ip)
        {
            try
            {
                var entry = Dns.GetHostEntry(ip);
                return entry.HostName != ip ? entry.HostName : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Pings every address (in parallel, one second each) and returns the hosts that answered.</summary>
        public static List<IPScanner> GetIPS(List<string> ips, bool withName, bool withPorts = false)
        {
            var found = new System.Collections.Concurrent.ConcurrentBag<IPScanner>();
            Parallel.ForEach(ips, new ParallelOptions { MaxDegreeOfParallelism = 32 }, ip =>
            {
                try
                {
                    using var ping = new Ping();
                    var reply = ping.Send(ip, 1000);
                    if (reply.Status == IPStatus.Success)
                    {
                        found.Add(new IPScanner { IPAddress = ip, TTL = reply.Options?.Ttl ?? 0 });
                    }
                }
                catch (Exception)
                {
                }
            });

            var table = new APRTable().GetAPRTable();
            var hosts = found.ToList();
            foreach (var host in hosts)
            {
                host.MacAddress = table.FirstOrDefault(y => y.IPAddress == host.IPAddress)?.MacAddress;
                if (host.MacAddress != null)
                {
                    try
                    {
                        host.Vendor = GlobalData.Vendors.GetManufacturer(host.MacAddress);
                    }
                    catch (Exception)
                    {
                    }
                }
                if (withName)
                {
                    host.Name = GetDnsName(host.IPAddress);
                }
                if (withPorts)
                {
                    host.Ports = _ports.Where(port => IsOpen(host.IPAddress, port)).ToList();
                }
            }
            return hosts;
        }

        private static bool IsOpen(string ip, int port)
        {
            try
            {
                using var client = new TcpClient();
                return client.ConnectAsync(ip, port).Wait(300) && client.Connected;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>The neighbour (ARP) table the ping sweeps leave behind, for matching IPs and MACs.</summary>
    public static class BasicDevicePingOpt
    {
        public static List<IAprTable> Scan()
        {
            return new APRTable().GetAPRTable();
        }
    }
}
