/*
 * Describes one observed flow by its source and destination address, both ports and a TCP-or-not
 * flag. The comparer counts two flows as the same only when all five fields are equal, and
 * NetworkModule relies on it to report each distinct flow once.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.NetworkModule
{
    public class NetworkConnection
    {
        public string Source { get; set; }

        public string Destination { get; set; }

        public bool TcpProtocol { get; set; }

        public int SrcPort { get; set; }

        public int DestPort { get; set; }

        public NetworkConnection() { }
        /// <summary>
        /// The arguments come in the order addresses, protocol flag, source port, destination port,
        /// which differs from the property order.
        /// </summary>
        public NetworkConnection(string source, string distanation, bool protocol, int sourceport, int destport)
        {
            Source = source;
            Destination = distanation;
            TcpProtocol = protocol;
            SrcPort = sourceport;
            DestPort = destport;
        }
    }

    public class NetworkConnectionCompare : IEqualityComparer<NetworkConnection>
    {
        public bool Equals(NetworkConnection x, NetworkConnection y)
        {
            return x.Source == y.Source && x.Destination == y.Destination && x.TcpProtocol == y.TcpProtocol && x.SrcPort == y.SrcPort && x.DestPort == y.DestPort;
        }

        /// <summary>
        /// Source and Destination must be non-null. XOR is symmetric, so a flow and its mirror
        /// (addresses and ports swapped) get the same hash but are still not Equal.
        /// </summary>
        public int GetHashCode([DisallowNull] NetworkConnection obj)
        {
            return obj.Source.GetHashCode() ^ obj.Destination.GetHashCode() ^ obj.TcpProtocol.GetHashCode() ^ obj.SrcPort.GetHashCode() ^ obj.DestPort.GetHashCode();
        }
    }
}
