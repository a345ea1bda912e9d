/*
 * Tracks a web site record, whether to send an incident, and a counter of sent incidents.
 */
using welreTix.netcore.Data;

namespace welreTix.netcore.Data

{
    public class UrlWatchData
    {
        public bool SendIncident { get; set; }
        public int SendedIncidentCounter { get; set; }
        public WebSiteAppDto WebSiteAppData { get; set; }
    }
}
