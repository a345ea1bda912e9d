/*
 * UDP packet record that adds nothing to the NetworkPacket fields.
 */
using System.Net.Sockets;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder.Srv;

public class UdpPacket : NetworkPacket
{
    public UdpPacket() : base()
    {
    }
}
