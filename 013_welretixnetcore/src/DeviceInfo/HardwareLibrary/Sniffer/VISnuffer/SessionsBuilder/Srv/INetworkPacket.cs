namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.VISnuffer.SessionsBuilder.Srv;

/// <summary>A packet of a session: endpoints, payload and its size in each direction.</summary>
public interface INetworkPacket
{
    string SourceIp { get; set; }
    string DestinationIp { get; set; }
    int SourcePort { get; set; }
    int DestinationPort { get; set; }
    byte[] Data { get; set; }
    DateTime SentTime { get; set; }
    int SentData { get; set; }
    int ReceivedData { get; set; }
}
