/*
 * Base record for a captured packet, holding both endpoints, a payload, a timestamp and byte
 * counts; the TCP session builder fills SentData or ReceivedData by direction and leaves the other
 * zero.
 */
using System;
using System.Net.Sockets;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder.Srv;

public abstract class NetworkPacket : INetworkPacket
{
    public string SourceIp { get; set; }
    public string DestinationIp { get; set; }
    public int SourcePort { get; set; }
    public int DestinationPort { get; set; }

    public byte[] Data { get; set; }
    public DateTime SentTime { get; set; }
    public int SentData { get; set; }
    public int ReceivedData { get; set; }
}
