using System;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;

namespace welreTix.netcore.Data.RemoteObjects
{
    /// <summary>
    /// Data for binding a device and task to a gateway URL for one session kind, as the remote
    /// helper sends it on the local channel.
    /// </summary>
    public class AssignGateway
    {
        public string Url { get; set; }
        public Guid DeviceId { get; set; }
        public Guid TaskId { get; set; }
        public SessionsEnum Session { get; set; }
        public Guid BasicDeviceId { get; set; }
    }
}
