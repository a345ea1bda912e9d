using System.Net;

namespace welreTix.netcore.Controller.UPNP.Base
{
    /// <summary>A device an SSDP search found, with its description's presentation page and services.</summary>
    public class SsdpDevice
    {
        public Uri Location { get; set; }
        public string DeviceType { get; set; }
        public string FriendlyName { get; set; }
        public Uri PresentationUrl { get; set; }
        public List<SsdpService> Services { get; set; } = new List<SsdpService>();
    }

    /// <summary>A device's root (the one its description file describes), as a publisher announces it.</summary>
    public class SsdpRootDevice : SsdpDevice
    {
    }

    public class SsdpService
    {
        public string ServiceType { get; set; }
        public Uri ControlUrl { get; set; }
    }

    public class UdpEndPoint
    {
        public string IPAddress { get; set; }
        public int Port { get; set; }
    }

    public class ReceivedUdpData
    {
        public byte[] Buffer { get; set; }
        public int ReceivedBytes { get; set; }
        public UdpEndPoint ReceivedFrom { get; set; }
    }
}
