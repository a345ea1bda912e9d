/*
 * Holds one guess about a device as an IFingerPrinter: operating system, version, vendor and a
 * Probability score. Unlike the struct printers, it is a reference type, so copies share state.
 */
using System.Net.Http;
using PacketDotNet;
using welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner
{
    internal class HttpFingerPrinter : IFingerPrinter
    {
        public string Os { get; set; }
        public string Verion { get; set; }
        
        public double Probability { get; set; }

        public string Vendor { get; set; }
    }
}
