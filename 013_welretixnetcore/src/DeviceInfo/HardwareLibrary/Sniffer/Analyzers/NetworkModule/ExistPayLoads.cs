/*
 * Holds an IP address, a port and an integer TcpUdpArp code as one record. Its comparer treats two
 * records as equal only when all three fields match, so a hashed collection given that comparer
 * stores each combination once.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.NetworkModule
{
    public class ExistPayLoads
    {
        public string IpAddress { get; set; }
        public int TcpUdpArp { get; set; }
        public ushort Port { get; set; }

        public ExistPayLoads() { }
        public ExistPayLoads(string ip, ushort port, int isTcp)
        {
            IpAddress = ip;
            Port = port;
            TcpUdpArp = isTcp;
        }
    }

    public class ExistPayLoadsCompare : IEqualityComparer<ExistPayLoads>
    {
        public bool Equals(ExistPayLoads x, ExistPayLoads y)
        {
            return x.IpAddress == y.IpAddress && x.TcpUdpArp == y.TcpUdpArp && x.Port == y.Port;
        }

        /// <summary>
        /// IpAddress must be non-null here because its GetHashCode is called directly, while Equals
        /// compares null addresses without throwing.
        /// </summary>
        public int GetHashCode([DisallowNull] ExistPayLoads obj)
        {
            return obj.IpAddress.GetHashCode() ^ obj.TcpUdpArp.GetHashCode() ^ obj.Port.GetHashCode();
        }
    }
}
