/*
 * Pairs an IP address string with a MAC address string.
 */
namespace welreTix.netcore.Data
{
    public class IpData
    {
        public string IpAdress { get; set; }
        public string Mac { get; set; }
    }
}
