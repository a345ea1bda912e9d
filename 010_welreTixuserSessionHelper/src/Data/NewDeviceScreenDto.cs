/*
 * One monitor as returned by MonitorFetcher and serialized into screenData.xml. It combines
 * identity fields with resolution, frequency, orientation, scaling and a primary-monitor flag.
 */
using welreTix.userSessionHelper.Controller;

namespace welreTix.userSessionHelper.Data
{
    public class NewDeviceScreenDto
    {
        public string SerialName { get; set; }
        public string Serial { get; set; }
        public System.Guid DeviceGuid { get; set; }
        public string MonitorName { get; set; }
        public string MonitorModel { get; set; }
        public string MonitorManufacturer { get; set; }
        public int ResolutionX { get; set; }
        public int ResolutionY { get; set; }
        public int Frequency { get; set; }
        public bool Availability { get; set; }
        public DisplayOrientation Orientation { get; set; }
        public double Scaling { get; set; }
        public bool IsPrimary { get; set; }
    }
}
