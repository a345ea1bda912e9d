/*
 * Describes one monitor attached to the device given by DeviceGuid: its name, model, manufacturer
 * and serial, its resolution and frequency, its orientation and scaling, its availability, and
 * whether it is the primary display.
 */
using System;
using welreTix.netcore.Enum;

namespace welreTix.netcore.Data
{
    public class NewDeviceScreenDto
    {
        public string SerialName { get; set; }
        public string Serial { get; set; }
        public Guid DeviceGuid { get; set; }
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
