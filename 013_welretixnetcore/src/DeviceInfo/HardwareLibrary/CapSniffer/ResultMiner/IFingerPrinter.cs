/*
 * Settable result of a fingerprint match: OS, version, vendor and a double probability.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner
{
    interface IFingerPrinter
    {
        public string Os { get; set; }
        public string Verion { get; set; }
        public string Vendor { get; set; }
        public double Probability { get; set; }
    }
}
