namespace welreTix.netcore.TestForGateway.Models
{
    /// <summary>
    /// A service the gateway announces over mDNS (MdnsServer): its type, port and TXT properties
    /// ("key=value").
    /// </summary>
    public class DnsServiceProfile
    {
        public string Type { get; set; }
        public ushort Port { get; set; }
        public string[]? Props { get; set; }

        /// <summary>
        /// The TXT strings of the answer to a query for this type: its properties.
        /// </summary>
        public List<string> CreateAnswer()
        {
            return Props != null ? Props.ToList() : new List<string>();
        }
    }

    /// <summary>
    /// A query for an announced type: who asked, for which type.
    /// </summary>
    public class MdnsReport
    {
        public string IpAddress { get; set; }
        public string Name { get; set; }
    }
}
