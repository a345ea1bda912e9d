/*
 * Records an error for a device with a timestamp, the IP address as text and the error message.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class OfflineDeviceError
    {
        public DateTime TimeStamp { get; set; }

        public Guid DeviceId { get; set; }

        public string Ip { get; set; }

        public string Error { get; set; }
    }
}
