namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Events
{
    /// <summary>A session the builders saw start: its endpoints and when.</summary>
    public class SessionsEventArgs : EventArgs
    {
        public DateTime TimeStamp { get; set; }
        public string SourceIp { get; set; }
        public int SourcePort { get; set; }
        public string DestinationIp { get; set; }
        public int DestinationPort { get; set; }
    }

    /// <summary>A finished session with its packets' sizes per direction.</summary>
    public class SessionClosedEventArgs : EventArgs
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string DestinationIp { get; set; }
        public int DestinationPort { get; set; }
        public bool IsTcp { get; set; }
        public List<Packet> Packets { get; set; }
    }

    public class Packet
    {
        public string SourceIp { get; set; }
        public string DestinationIp { get; set; }
        /// <summary>Bytes the session's client received in this packet (0 when it sent it).</summary>
        public int DataDownLength { get; set; }
        /// <summary>Bytes the session's client sent in this packet (0 when it received it).</summary>
        public int DataUpLength { get; set; }
    }
}
