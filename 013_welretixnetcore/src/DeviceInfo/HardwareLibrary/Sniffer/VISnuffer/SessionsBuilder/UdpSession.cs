/*
 * Tracks UDP flows from captured packets. UdpSession identifies a flow by its two endpoints
 * regardless of direction, and UdpStreamBuilder keys a dictionary of UdpRecon objects with it.
 * HandlePacket builds a lookup session per packet, registers unseen flows and raises
 * NewSessionArraived, then passes the packet to that flow's UdpRecon. Unlike the TCP builder, no
 * packet removes an entry, so flows stay in the dictionary for the builder's lifetime. Udpfragment
 * is a singly linked node holding lengths, bytes and the next fragment, and UdpStream holds
 * endpoints, a data stream and a packet list.
 */
using System;
using System.Collections.Generic;
using PacketDotNet;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Events;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder.Srv;
using UdpPacket = welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder.Srv.UdpPacket;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder;

internal class Udpfragment
{
    public ulong len;
    public ulong data_len;
    public byte[] data;
    public Udpfragment next;
}

/// <summary> 
/// Represents a UDP session going with the other elements of the Sniffer code. <see cref="UdpSession"/>
/// </summary>
public class UdpSession : NetworkSessionProxy<UdpPacket>
{
    public byte[] Data { get; set; }

    public override List<UdpPacket> Packets { get; set; }

    public UdpSession()
    {
        Packets = new List<UdpPacket>();
    }

    public override bool Equals(object obj)
    {
        if (!(obj is UdpSession session))
        {
            return false;
        }

        UdpSession anotherSession = session;
        // Either direction of the same four values is equal, for example A:53 to B:5000 and B:5000
        // to A:53.
        return ((SourceIp == anotherSession.SourceIp && DestinationIp == anotherSession.DestinationIp && SourcePort == anotherSession.SourcePort && DestinationPort == anotherSession.DestinationPort) || (SourceIp == anotherSession.DestinationIp && DestinationIp == anotherSession.SourceIp && SourcePort == anotherSession.DestinationPort && DestinationPort == anotherSession.SourcePort));
    }
    public override int GetHashCode()
    {
        // XOR makes the hash independent of direction, matching Equals; a null address string
        // throws here.
        return (SourceIp.GetHashCode() ^ SourcePort.GetHashCode() ^ DestinationPort.GetHashCode() ^ DestinationIp.GetHashCode());
    }
}

public class UdpStream
{
    public string SourceIp { get; set; }
    public string DestinationIp { get; set; }
    public int SourcePort { get; set; }
    public int DestinationPort { get; set; }
    public System.IO.Stream Data { get; set; }

    public List<UdpPacket> Packets { get; set; }

    public UdpStream()
    {
        Packets = new List<UdpPacket>();
    }
}

internal class UdpStreamBuilder
{
    private Dictionary<UdpSession, UdpRecon> _sessions;
    public event EventHandler<SessionsEventArgs> NewSessionArraived;
    public UdpStreamBuilder()
    {
        _sessions = new Dictionary<UdpSession, UdpRecon>();
    }

    public void HandlePacket(PacketDotNet.UdpPacket udpPacket)
    {
        // Both casts assume the parent is an IPPacket and throw InvalidCastException otherwise.
        UdpSession udpSession = new UdpSession()
        {
            SourceIp = ((IPPacket)udpPacket.ParentPacket).SourceAddress.ToString(),
            SourcePort = udpPacket.SourcePort,
            DestinationIp = ((IPPacket)udpPacket.ParentPacket).DestinationAddress.ToString(),
            DestinationPort = udpPacket.DestinationPort
        };
        if (!_sessions.ContainsKey(udpSession))
        {
            UdpRecon reconUdp = new UdpRecon();
            _sessions.Add(udpSession, reconUdp);

            // Raised only the first time a flow is seen, with a UTC timestamp where the TCP
            // builder uses local time.
            NewSessionArraived?.Invoke(null, new SessionsEventArgs()
            {
                TimeStamp = DateTime.UtcNow,
                SourceIp = udpSession.SourceIp,
                DestinationIp = udpSession.DestinationIp,
                DestinationPort = udpSession.DestinationPort,
                SourcePort = udpSession.SourcePort,
            });
        }

        _sessions[udpSession].ReassemblePacket(udpPacket);
    }
}
