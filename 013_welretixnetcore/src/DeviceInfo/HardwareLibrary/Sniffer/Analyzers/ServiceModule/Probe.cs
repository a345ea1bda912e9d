/*
 * Holds one service probe: a TCP flag, its name, payload text, rarity, fallback name, two wait
 * values, plain and SSL port sets and a SubMatch list. Its setters are internal to the assembly.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.ServiceModule
{
    public class Probe
    {
        public bool TcpType { get; internal set; }
        public string Name { get; internal set; }
        public string PayLoad { get; internal set; }
        public int Rarity { get; internal set; }
        public string FallBack { get; internal set; }
        public int TotalWaits { get; internal set; }
        public int TcpWrappedms { get; internal set; }
        internal Ports Ports { get; set; }
        internal Ports SslPorts { get; set; }
        internal List<SubMatch> Matches { get; set; }
    }
}
