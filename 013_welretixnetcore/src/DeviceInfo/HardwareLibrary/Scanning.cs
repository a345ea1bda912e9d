/*
 * Plain data carriers that pair an IP address and MAC string with fingerprint data. The UDP and
 * TCP forms hold lists of fingerprints, and the TCP form adds a port. FingerChecK holds a single
 * fingerprint and marks TCP with a flag. Weights groups five tunable doubles.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary
{
    internal struct UdpFingerChecK
    {
        internal IPAddress Point { get; set; }
        internal string MacAddress { get; set; }
        internal List<BasicFingerPrint> Finger { get; set; }
    }

    internal struct FingerChecKTcp
    {
        internal IPAddress Point { get; set; }
        internal string MacAddress { get; set; }
        internal List<BasicFingerPrint> Finger { get; set; }
        internal ushort Port { get; set; }
    }
    internal struct FingerChecK
    {
        public ushort Port { get; internal set; }
        internal IPAddress Point { get; set; }
        internal string MacAddress { get; set; }
        internal BasicFingerPrint Finger { get; set; }
        internal bool IsTcp { get; set; }
        /// <summary>
        /// Nullable, so a check can carry no flags value at all.
        /// </summary>
        internal ushort? Flags { get; set; }
    }
    public struct Weights
    {
        /// <summary>
        /// Each weight starts at 3, so every source counts equally until changed; default(Weights)
        /// and new array elements skip this constructor and leave every weight at 0.
        /// </summary>
        public Weights()
        {
            TcpWeight = 3;
            DhcpWeight = 3;
            HttpWeight = 3;
            WebAgentWeight = 3;
            ServiceWeight = 3;
        }
        public double TcpWeight { get; set; }
        public double DhcpWeight { get; set; }
        public double HttpWeight { get; set; }
        public double WebAgentWeight { get; set; }
        public double ServiceWeight { get; set; }
    }
}
