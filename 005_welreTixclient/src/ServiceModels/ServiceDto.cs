using System;

namespace welreTix.client.ServiceModels
{
    /// <summary>
    /// A Windows service the backend watches on this device.
    /// </summary>
    public class ServiceDto
    {
        public bool WatchStatus { get; set; }
    }

    /// <summary>
    /// A service offered to the device (services panel).
    /// </summary>
    public class Service
    {
    }
}
