/*
 * Gathers the evidence for one host, keyed by MAC and IP address: lists of BasicFingerPrint, lists
 * of port numbers and a small int array. Every collection starts out empty rather than null, so
 * callers can add to it at once.
 */
using System.Collections.Generic;
using System.Net;
using welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase;
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner
{
    internal class PrintChance
    {
        public string MacAddress { get; set; }
        public IPAddress IpAddress { get; set; }
        public List<BasicFingerPrint> TcpWin { get; set; } = new();
        public List<BasicFingerPrint> AnotherTcp { get; set; } = new();
        public List<BasicFingerPrint> UdpFingerPrints { get; set; } = new();
        public List<ushort> Ports { get; set; } = new();
        public List<ushort> PortsWin { get; set; } = new();
        /// <summary>
        /// Always allocated with exactly three slots, and the setter can replace it; with the
        /// initial array, indexes outside 0–2 throw.
        /// </summary>
        public int[] PrintCance { get; set; } = new int[3];
    }
}
