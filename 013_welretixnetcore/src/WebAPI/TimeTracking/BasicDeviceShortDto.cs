using System;

namespace welreTix.timetracking.Lib.Data
{
    /// <summary>
    /// Basic Device
    /// </summary>
    public class BasicDeviceShortDto
    {
        /// <summary>
        /// Id of the basic device
        /// </summary>
        public Guid DeviceId { get; set; }

        /// <summary>
        /// Name of the basic device
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Serial number of the basic device
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Custom serial number of the basic device
        /// </summary>
        public string CustomSerialNumber { get; set; }

        /// <summary>
        /// Hostname
        /// </summary>
        public string DeviceLink { get; set; }

        /// <summary>
        /// Basic device type
        /// </summary>
        public BasicDeviceType BasicDeviceType { get; set; }

        /// <summary>
        /// Hardware type
        /// </summary>
        public DeviceType HardwareType { get; set; }

        /// <summary>
        /// Is basic device
        /// </summary>
        public bool IsBasicDevice { get; set; }
    }
}
