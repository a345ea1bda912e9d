/*
 * Reports that a device disconnected, giving its connection id and a list of ArtOfProgrammingType
 * values.
 */
using System;
using System.Collections.Generic;
using welreTix.netcore.Enum;

namespace welreTix.netcore.Data.RemoteObjects.Signalling.DeviceEvent
{
    public class DisconnectedDeviceEvent
    {
        public string ConnectionId { get; set; }

        public Guid DeviceId { get; set; }

        public List<ArtOfProgrammingType> Types { get; set; }
    }
}
