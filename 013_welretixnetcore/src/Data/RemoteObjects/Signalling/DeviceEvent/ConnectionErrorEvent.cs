/*
 * Reports a connection error for a device with the connection id, an ArtOfProgrammingType value
 * and a message.
 */
using System;
using welreTix.netcore.Enum;

namespace welreTix.netcore.Data.RemoteObjects.Signalling.DeviceEvent
{
    public class ConnectionErrorEvent
    {
        public string ConnectionId { get; set; }

        public Guid DeviceId { get; set; }

        public ArtOfProgrammingType Type { get; set; }

        public string Message { get; set; }
    }
}
