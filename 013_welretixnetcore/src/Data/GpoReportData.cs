/*
 * Holds a user name, a last updated time and a list of GpoEntry items; the list starts null.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace welreTix.netcore.Data
{
    public class GpoReportData
    {
        public string UserName { get; set; }
        public DateTime LastUpdated { get; set; }
        public List<GpoEntry> GpoEntryList { get; set; }
    }
}
