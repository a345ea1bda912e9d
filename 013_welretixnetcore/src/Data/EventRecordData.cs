/*
 * Links an event id to a scan by its id and info text.
 */
namespace welreTix.netcore.Data
{
    public class EventRecordData
    {
        public string ScanId { get; set; }
        public string ScanInfo { get; set; }
        public int EventId { get; set; }
    }
}
