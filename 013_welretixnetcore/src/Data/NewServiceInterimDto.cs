/*
 * Plain data holders for a new service: an address, more addresses as one string, an optional
 * port, a user id list string and named OID/value entries.
 */
namespace welreTix.netcore.Data
{
    public class NewServiceInterimDto
    {
        public string ServiceType { get; set; }
        public string Url { get; set; }
        public string OtherUrls { get; set; }
        public int? Port { get; set; }
        public string UserIdList { get; set; }
        public List<SnmpWikis> Wikies { get; set; }
    }

    public class SnmpWikis
    {
        public string Name { get; set; }
        public string OId { get; set; }
        public string Value { get; set; }
    }
}
