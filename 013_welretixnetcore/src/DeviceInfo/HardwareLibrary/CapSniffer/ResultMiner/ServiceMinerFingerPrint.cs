/*
 * Pairs an IP address string with the fingerprint guesses for it; the list entries may be null.
 */
using System.Collections.Generic;
using PacketDotNet;
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner
{
    internal class ServiceMinerFingerPrint
    {
        public List<IFingerPrinter?> PrinterList { get; set; }
        public string IpAddress { get; set; }
    }
}
