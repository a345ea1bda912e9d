/*
 * Holds one IPv4 address and its subnet mask, both as strings.
 */
namespace welreTix.netcore.Data
{
    public class IpAdressList
    {
        public string Ipv4Adress { get; set; }
        public string Ipv4SubnetMask { get; set; }
    }
}
