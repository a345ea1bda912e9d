namespace welreTix.netcore.Controller.Recognizer.OnvifDiscovery.Models
{
    /// <summary>An ONVIF device's answer to a WS-Discovery probe.</summary>
    public class DiscoveryDevice
    {
        /// <summary>Host of the first service address.</summary>
        public string Address { get; set; }
        public IEnumerable<string> XAdresses { get; set; }
        public IEnumerable<string> Types { get; set; }
        public string Model { get; set; }
        public string Mfr { get; set; }
    }
}
