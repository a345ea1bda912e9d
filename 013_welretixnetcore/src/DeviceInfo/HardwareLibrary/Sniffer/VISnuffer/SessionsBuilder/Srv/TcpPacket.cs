/*
 * TCP packet record that adds nothing to the NetworkPacket fields.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder.Srv;

public class TcpPacket : NetworkPacket
{
    public TcpPacket() : base()
    {
    }
}
