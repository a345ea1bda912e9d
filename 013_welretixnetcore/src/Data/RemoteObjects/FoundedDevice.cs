/*
 * A found device record pairs IP and MAC address strings with AddedDeviceData holding model,
 * manufacturer, name, subtypes and serial.
 */
using welreTix.netcore.Enum;
using System.ComponentModel.Design;

namespace welreTix.netcore.Data.RemoteObjects
{
    public class FoundedDevice
    {
        public string IpAddress { get; set; }
        public string MacAddress { get; set; }
        public AddedDeviceData DeviceData { get; set; }
    }

    public class AddedDeviceData
    {
        public string Model { get; set; }
        public string Manufacturer { get; set; }
        public string Name { get; set; }
        public string SubTypes { get; set; }
        public string Serial { get; set; }
    }
}
