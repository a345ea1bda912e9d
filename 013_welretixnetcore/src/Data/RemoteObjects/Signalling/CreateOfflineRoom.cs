/*
 * Requests an offline room for a task and a device, giving the session kind and a key string.
 */
using System;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class CreateOfflineRoom
    {
        public Guid TaskId { get; set; }

        public SessionsEnum Session { get; set; }

        public Guid DeviceId { get; set; }

        public string Key { get; set; }
    }
}
