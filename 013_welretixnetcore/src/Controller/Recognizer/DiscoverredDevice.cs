namespace welreTix.netcore.Controller.Recognizer
{
    /// <summary>A network device as the recognizers found it, merged by address (see RecognizeElements).</summary>
    public class DiscoverredDevice
    {
        public string Name { get; set; }
        public List<string> IPAddress { get; set; }
        public string Url { get; set; }
        public List<int> Port { get; set; }
        public string MacAddress { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceType { get; set; }
        public int DeviceVersion { get; set; }
        public string DeviceDescripton { get; set; }
        public string PresentationUri { get; set; }
        public Dictionary<string, string> CustomProperties { get; set; }
        public string InfoXML { get; set; }
        public string InfoJson { get; set; }
        public string FunctionsUrl { get; set; }
        public string RootDevice { get; set; }
        public string ServicesLink { get; set; }
        public string Services { get; set; }
        public bool IsWithCredentials { get; set; }
        /// <summary>Manufacturing date of the MAC's block (mac-ages.csv), when known.</summary>
        public DateTime? Age { get; set; }
    }
}
