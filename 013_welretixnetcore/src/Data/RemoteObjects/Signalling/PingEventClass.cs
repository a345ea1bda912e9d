/*
 * Describes one ping event: the session, host and URL strings, the event and error messages, the
 * target and own device ids, and a timestamp.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class PingEventClass
    {
        public string Session { get; set; }

        public string Host { get; set; }

        public string Url { get; set; }

        public string EventMessage { get; set; }

        public string ErrorMessage { get; set; }

        public Guid DeviceId { get; set; }

        public Guid OwnDeviceId { get; set; }

        public DateTime TimeStamp { get; set; }
    }
}
