using System.Net;

namespace welreTix.netcore.Controller.Recognizer.ZeroConfirm
{
    /// <summary>A host's zeroconf announcement: its addresses and the services it offers.</summary>
    public class ZeroConfModel
    {
        public string MacAddress { get; set; }
        public string IpAddress { get; set; }
        public List<ZeroConfService> Services { get; set; } = new List<ZeroConfService>();
    }

    /// <summary>One announced service: its type ("http", "ssh", "rtsp"…), path property and port.</summary>
    public class ZeroConfService
    {
        public string Type { get; set; }
        public string Property { get; set; }
        public int Port { get; set; }
    }

    /// <summary>The network adapter an announcement came in on.</summary>
    public class AdapterInformation
    {
        public string Name { get; set; }
        public IPAddress Address { get; set; }
    }
}
