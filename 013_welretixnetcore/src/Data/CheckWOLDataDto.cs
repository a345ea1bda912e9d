using System;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// Asks the backend whether a sub-device may wake the given device over the LAN.
    /// </summary>
    public class CheckWOLDataDto
    {
        public Guid DeviceId { get; set; }
    }
}
