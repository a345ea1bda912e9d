using System;

namespace welreTix.client.ServiceModels
{
    /// <summary>
    /// A Windows service the backend watches on this device.
    /// </summary>
    public class ServiceDto
    {
        public Guid Id { get; set; }
        public DateTime TimeStamp { get; set; }
        public string Name { get; set; }
        public bool WatchStatus { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// A service offered to the device (services panel).
    /// </summary>
    public class Service
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
