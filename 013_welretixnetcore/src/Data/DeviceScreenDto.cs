/*
 * Describes one monitor attached to a device. It records serial name, model, manufacturer,
 * resolution in pixels, refresh frequency, availability, scaling factor, and an orientation taken
 * from the display orientation enum in the Enum namespace.
 */
using System;

namespace welreTix.netcore.Data
{
    public class DeviceScreenDto
    {
        public string SerialName { get; set; }
        public Guid Id { get; set; }
        public Guid DeviceGuid { get; set; }
        public string MonitorName { get; set; }
        public string MonitorModel { get; set; }
        public string MonitorManufacturer { get; set; }
        public int ResolutionX { get; set; }
        public int ResolutionY { get; set; }
        public int Frequency { get; set; }
        public bool Availability { get; set; }
        public welreTix.netcore.Enum.DisplayOrientation Orientation { get; set; }
        public double Scaling { get; set; }

    }
}
