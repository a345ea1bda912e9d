/*
 * Pairs a MAC address string with a vendor name string.
 */
namespace welreTix.netcore.Data.ObjectConverter
{
    public class OUIInfo
    {
        public string MACAddress { get; set; }
        public string Vendor { get; set; }
    }
}
