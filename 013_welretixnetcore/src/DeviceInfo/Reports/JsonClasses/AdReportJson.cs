/*
 * Bundles the group, user and computer lists into one report; only the computer list is marked
 * nullable.
 */
using System.Collections.Generic;

namespace welreTix.netcore.DeviceInfo.Reports.JsonClasses
{
    public class AdReportJson
    {
        public List<AdGroupJson> Group { get; set; }
        public List<AdUserJson> Users { get; set; }
        public List<AdComputerJson>? Computer { get; set; }
    }
}
