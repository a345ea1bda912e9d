/*
 * Tracks TCP connections from captured packets and reports each one when it ends. TcpSession
 * identifies a connection by its two endpoints regardless of direction, and TcpSessionsBuilder
 * uses it as the key of a dictionary holding one TcpRecon per connection. HandlePacket builds a
 * lookup session from each PacketDotNet packet, registers unseen connections and raises
 * NewSessionArraived, then hands the packet to that connection's TcpRecon. On FIN or RST it
 * converts the recon's packets into records, raises SessionCompleted with per-packet up and down
 * byte counts, and drops the entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PacketDotNet;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Events;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder.Srv;
using TcpPacket = welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder.Srv.TcpPacket;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder;

public class TcpSession : NetworkSessionProxy<TcpPacket>
{
    public System.IO.Stream Data { get; set; }

    public override List<TcpPacket> Packets { get; set; }

    public TcpSession()
    {
        Packets = new List<TcpPacket>();
    }

    public DateTime StartTime { get; internal set; }
    public override bool Equals(object obj)
    {
        if (!(obj is TcpSession session))
        {
            return false;
        }

        TcpSession anotherSession = session;
        // Direction does not matter: A:1000 to B:80 equals B:80 to A:1000, so both halves of a
        // conversation map to one dictionary entry.
        return ((SourceIp == anotherSession.SourceIp && DestinationIp == anotherSession.DestinationIp && SourcePort == anotherSession.SourcePort && DestinationPort == anotherSession.DestinationPort) || (SourceIp == anotherSession.DestinationIp && DestinationIp == anotherSession.SourceIp && SourcePort == anotherSession.DestinationPort && DestinationPort == anotherSession.SourcePort));
    }

    public override int GetHashCode()
    {
        // XOR is order-independent, so swapping the endpoints gives the same hash, which keeps
        // hashing consistent with Equals; a null SourceIp or DestinationIp throws here.
        return (SourceIp.GetHashCode() ^ SourcePort.GetHashCode() ^ DestinationPort.GetHashCode() ^ DestinationIp.GetHashCode());
    }
}

internal class TcpSessionsBuilder
{
    private Dictionary<TcpSession, TcpRecon> _sessions;

    public event EventHandler<SessionsEventArgs> NewSessionArraived;
    public event EventHandler<SessionClosedEventArgs> SessionCompleted;

    public TcpSessionsBuilder()
    {
        _sessions = new Dictionary<TcpSession, TcpRecon>();
    }

    public void HandlePacket(PacketDotNet.TcpPacket tcpPacket)
    {
        // The direct cast throws InvalidCastException if the parent is not an IPPacket.
        IPPacket parent = (IPPacket)tcpPacket.ParentPacket;

        TcpSession tcpSession = new TcpSession()
        {
            SourceIp = parent.SourceAddress.ToString(),
            SourcePort = tcpPacket.SourcePort,
            DestinationIp = parent.DestinationAddress.ToString(),
            DestinationPort = tcpPacket.DestinationPort,
            StartTime = DateTime.Now
        };

        if (!_sessions.ContainsKey(tcpSession))
        {
            TcpRecon reconTcp = new TcpRecon();
            _sessions.Add(tcpSession, reconTcp);

            NewSessionArraived?.Invoke(null, new SessionsEventArgs()
            {
                TimeStamp = DateTime.Now,
                DestinationIp = tcpSession.DestinationIp,
                DestinationPort = tcpSession.DestinationPort,
                SourceIp = tcpSession.SourceIp,
                SourcePort = tcpSession.SourcePort
            });
        }
        _sessions[tcpSession].ReassemblePacket(tcpPacket);

        // Any packet carrying the FIN or RST flag ends the session.
        if ((tcpPacket.Flags & 1) != 0 || (tcpPacket.Flags & 4) != 0)
        {
            // The stored key is fetched because the dictionary keeps the first session added,
            // whose StartTime and Packets belong to the connection, not to this per-packet lookup
            // object.
            tcpSession = _sessions.Keys.First(s => s.Equals(tcpSession));
            foreach (PacketDotNet.TcpPacket packetTcp in _sessions[tcpSession].packets)
            {
                IPPacket parentIp = (IPPacket)packetTcp.ParentPacket;
                // Direction is decided by IP address alone, against the source of the first packet
                // seen, so that side counts as the client.
                bool isSentByClient = (parentIp.SourceAddress.ToString() == tcpSession.SourceIp);

                tcpSession.Packets.Add(new TcpPacket()
                {
                    SourceIp = parentIp.SourceAddress?.ToString(),
                    SourcePort = packetTcp.SourcePort,
                    DestinationIp = parentIp.DestinationAddress?.ToString(),
                    DestinationPort = packetTcp.DestinationPort,
                    SentTime = DateTime.Now,
                    SentData = isSentByClient ? packetTcp.TotalPacketLength : 0,
                    ReceivedData = !isSentByClient ? packetTcp.TotalPacketLength : 0
                });
            }

            SessionCompleted?.Invoke(null, new SessionClosedEventArgs()
            {
                StartTime = tcpSession.StartTime,
                EndTime = DateTime.Now,
                DestinationIp = tcpSession.DestinationIp,
                DestinationPort = tcpSession.DestinationPort,
                IsTcp = true,
                Packets = tcpSession.Packets.Select(y => new Events.Packet()
                {
                    SourceIp = y.SourceIp,
                    DestinationIp = y.DestinationIp,
                    DataDownLength = y.ReceivedData,
                    DataUpLength = y.SentData
                }).ToList()
            });
            // After removal, a later packet with the same endpoints starts a new entry and raises
            // NewSessionArraived again.
            _sessions.Remove(tcpSession);
        }
    }
}
