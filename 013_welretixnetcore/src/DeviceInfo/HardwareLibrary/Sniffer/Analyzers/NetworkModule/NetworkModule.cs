/*
 * Turns TCP and UDP packets into NetworkConnection records and raises ParsedItemDetected once for
 * each new flow, passing the NetworkConnection as the sender and null as the argument. The started
 * flag gates both packet overloads: the constructor sets it, Dispose clears it and Restart sets it
 * again. Flash forgets the flows already seen, so later packets are reported anew. The session and
 * stream overloads do nothing.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder.Srv;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder;
using System;
using System.Collections.Generic;
using System.Linq;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.NetworkModule
{
    class NetworkModule : IModule, IDisposable
    {
        private bool _started;
        private HashSet<NetworkConnection> _connections;
        private NetworkConnectionCompare _compare;
        public string Name
        {
            get
            {
                return "Network";
            }
        }

        public event EventHandler<Object> ParsedItemDetected;

        public NetworkModule(bool started)
        {
            _connections = new HashSet<NetworkConnection>();
            this._compare = new NetworkConnectionCompare();
            this._started = started;
        }

        public void Analyze(UdpPacket udpPacket)
        {
            if (_started)
            {
                this.AnalyseEx(udpPacket.SourceIp, udpPacket.DestinationIp, udpPacket.SourcePort, udpPacket.DestinationPort, false);

            }
        }

        public void Analyze(TcpPacket tcpPacket)
        {
            if (_started)
            {
                this.AnalyseEx(tcpPacket.SourceIp, tcpPacket.DestinationIp, tcpPacket.SourcePort, tcpPacket.DestinationPort, true);

            }
        }

        public void Analyze(TcpSession tcpSession)
        {
        }

        public void Analyze(UdpStream udpStream)
        {
        }

        /// <summary>
        /// The seen-check goes through the five-field comparer rather than the set's own equality,
        /// so a new instance with the same fields counts as seen. The event fires only after the
        /// add, so a handler finds the flow already recorded.
        /// </summary>
        private void AnalyseEx(string source, string destination, int srcport, int dstport, bool isTcp)
        {
            NetworkConnection network = new NetworkConnection(source, destination, isTcp, srcport, dstport);
            if (!this._connections.Contains(network, _compare))
            {
                this._connections.Add(network);
                
                this.ParsedItemDetected?.Invoke(network, null);
            }
        }

        public void Dispose()
        {
            this._started = false;
        }

        /// <summary>
        /// Replaces the set instead of clearing it and leaves the started flag alone, so analysis
        /// carries on.
        /// </summary>
        public void Flash()
        {
            this._connections = new HashSet<NetworkConnection>();
        }

        public void Restart()
        {
            this._started = true;
        }
    }
}
