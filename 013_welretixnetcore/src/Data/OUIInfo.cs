/*
 * Pairs a MAC address string with a vendor name.
 */
namespace welreTix.netcore.Data;

public class OUIInfo
{
    public string MACAddress { get; set; }
    public string Vendor { get; set; }
}
