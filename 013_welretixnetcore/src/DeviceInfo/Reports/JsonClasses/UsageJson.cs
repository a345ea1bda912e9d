/*
 * One usage snapshot: CPU and RAM summaries, one entry per drive, and per-zone drive and fan-zone
 * temperatures.
 */
using System.Collections.Generic;

namespace welreTix.netcore.DeviceInfo.Reports.JsonClasses
{
    public class UsageJson
    {
        public UsageElementJson Cpu { get; set; }
        public UsageElementJson Ram { get; set; }
        public List< UsageElementJson>? Hdd { get; set; }
        public List<TemperatureHolder>? TemperatureHdd { get; set; }
        public List<TemperatureHolder>? TemperatureFanzone { get; set; }
    }
}
