using System;

namespace welreTix.netcore.Data.RemoteObjects
{
    public class ChangeDeviceLink
    {
        public Guid DeviceId { get; set; }
        public string DeviceLink { get; set; }
        public string DeviceIp { get; set; }
        public string Mac { get; set; }
    }
}
