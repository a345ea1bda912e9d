/*
 * Names a temperature zone and holds its min, max and average summary.
 */
namespace welreTix.netcore.DeviceInfo.Reports.JsonClasses
{
    public class TemperatureHolder
    {
        public string ZoneName { get; set; }
        public UsageElementJson Usage { get; set; }
    }
}
