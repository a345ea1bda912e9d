using System.Net;
using PacketDotNet;
using SharpPcap;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Connections
{
    /// <summary>
    /// Follows TCP connections in captured segments: a connection is found at its first segment (its
    /// sender is Flows[0], the peer Flows[1]) and closes on RST, on FIN from both sides, or after
    /// ConnectionTimeout without segments.
    /// </summary>
    public class TcpConnectionManager
    {
        private readonly List<TcpConnection> _connections = new List<TcpConnection>();

        public delegate void ConnectionFoundDelegate(TcpConnection c);

        public event ConnectionFoundDelegate OnConnectionFound;

        public TimeSpan ConnectionTimeout { get; set; } = TimeSpan.FromMinutes(5);

        public void ProcessPacket(PosixTimeval timeval, TcpPacket tcp)
        {
            lock (_connections)
            {
                foreach (var stale in _connections.Where(y => timeval.Date - y.LastPacket > ConnectionTimeout).ToList())
                {
                    _connections.Remove(stale);
                    stale.Close(timeval, tcp, TcpConnection.CloseType.ConnectionTimeout);
                }

                var connection = _connections.FirstOrDefault(y => y.IsMatch(tcp));
                if (connection == null)
                {
                    connection = new TcpConnection(tcp);
                    _connections.Add(connection);
                    OnConnectionFound?.Invoke(connection);
                }
                if (connection.HandlePacket(timeval, tcp))
                {
                    _connections.Remove(connection);
                }
            }
        }
    }

    public class TcpConnection
    {
        public enum CloseType
        {
            RstPacket,
            FinPackets,
            ConnectionTimeout
        }

        public delegate void ConnectionClosedDelegate(PosixTimeval timeval, TcpConnection connection, TcpPacket tcp, CloseType closeType);

        public event ConnectionClosedDelegate OnConnectionClosed;

        public TcpConnection(TcpPacket tcp)
        {
            var ip = (IPPacket)tcp.ParentPacket;
            Flows = new[]
            {
                new TcpFlow { address = ip.SourceAddress, port = tcp.SourcePort },
                new TcpFlow { address = ip.DestinationAddress, port = tcp.DestinationPort }
            };
        }

        public TcpFlow[] Flows { get; }

        public DateTime LastPacket { get; private set; }

        internal bool IsMatch(TcpPacket tcp)
        {
            var ip = (IPPacket)tcp.ParentPacket;
            return Flows[0].Is(ip.SourceAddress, tcp.SourcePort) && Flows[1].Is(ip.DestinationAddress, tcp.DestinationPort)
                || Flows[1].Is(ip.SourceAddress, tcp.SourcePort) && Flows[0].Is(ip.DestinationAddress, tcp.DestinationPort);
        }

        /// <summary>Counts the segment to its flow; true when it closed the connection.</summary>
        internal bool HandlePacket(PosixTimeval timeval, TcpPacket tcp)
        {
            LastPacket = timeval.Date;
            var ip = (IPPacket)tcp.ParentPacket;
            var flow = Flows[0].Is(ip.SourceAddress, tcp.SourcePort) ? Flows[0] : Flows[1];
            flow.Packets++;
            if (tcp.Reset)
            {
                Close(timeval, tcp, CloseType.RstPacket);
                return true;
            }
            if (tcp.Finished)
            {
                flow.Finished = true;
            }
            if (Flows.All(y => y.Finished))
            {
                Close(timeval, tcp, CloseType.FinPackets);
                return true;
            }
            return false;
        }

        internal void Close(PosixTimeval timeval, TcpPacket tcp, CloseType closeType)
        {
            OnConnectionClosed?.Invoke(timeval, this, tcp, closeType);
        }
    }

    /// <summary>One direction of a connection: its sender's address and port.</summary>
    public class TcpFlow
    {
        public IPAddress address;
        public int port;

        public int Packets { get; set; }
        public bool Finished { get; set; }

        internal bool Is(IPAddress other, int otherPort) => address.Equals(other) && port == otherPort;
    }

    /// <summary>A connection seen opening or (with CloseType) closing.</summary>
    public class NewConnectionEventArgs : EventArgs
    {
        public string ClientIp { get; set; }
        public int? ClientPort { get; set; }
        public string ServerIp { get; set; }
        public int? ServerPort { get; set; }
        public bool OnOpen { get; set; }
        public string CloseType { get; set; }
    }
}
