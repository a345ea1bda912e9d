/*
 * Holds one group entry; Members is a single optional string, not a list.
 */
namespace welreTix.netcore.DeviceInfo.Reports.JsonClasses
{
    public class AdGroupJson
    {
        public string? OuName { get; set; }
        public string Name { get; set; }
        public string? Members { get; set; }
    }
}
