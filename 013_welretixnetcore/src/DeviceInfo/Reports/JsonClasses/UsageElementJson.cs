/*
 * Min, max and average of one series of samples, with an optional name such as a drive key.
 */
namespace welreTix.netcore.DeviceInfo.Reports.JsonClasses
{
    public class UsageElementJson
    {
        public string? UsageElementName { get; set; }
        public double MinValue {  get; set; }
        public double MaxValue { get; set; }
        public double AvarageValue { get; set; }
    }
}
