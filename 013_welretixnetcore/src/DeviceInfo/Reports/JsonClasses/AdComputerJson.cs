/*
 * Holds one computer entry with a required name and an optional operating system and OU name.
 */
namespace welreTix.netcore.DeviceInfo.Reports.JsonClasses
{
    public class AdComputerJson
    {
        public string? OperatingSystem { get; set; }
        public string Name { get; set; }
        public string? OuName { get; set; }
    }
}
