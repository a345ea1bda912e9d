/*
 * Holds a plug-and-play device's status, class, friendly name and instance id as strings.
 */
namespace welreTix.netcore.Data
{
    public class PnPDeviceData
    {
        public string Status { get; set; }
        public string Class { get; set; }
        public string FriendlyName { get; set; }
        public string InstanceId { get; set; }
    }
}
