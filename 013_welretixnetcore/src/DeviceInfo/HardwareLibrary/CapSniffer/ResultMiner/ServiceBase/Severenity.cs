namespace welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase
{
    /// <summary>Syslog severities (RFC 5424), the low three bits of a message's priority.</summary>
    enum Severenity : byte
    {
        Emergency = 0,
        Alert = 1,
        Critical = 2,
        Error = 3,
        Warning = 4,
        Notice = 5,
        Informational = 6,
        Debug = 7
    }

    /// <summary>A service probe's request pattern.</summary>
    internal struct Request
    {
        internal string Match { get; }
    }
}
