/*
 * Holds an optional IPv4 address, IPv4 subnet mask and IPv6 address, all kept as plain text.
 */
using System.Net.NetworkInformation;
namespace welreTix.netcore.DeviceInfo.Reports.JsonClasses
{
    public class IpAdressJson
    {
        public string? Ipv4Adress { get; set; }
        public string? Pv4SubnettMask { get; set; }
        public string? Pv6Adress { get; set; }
    }
}
