using System;
using System.Collections.Generic;
using welretix.netcore.Enum;

namespace welretix.netcore.Data.RemoteObjects.Signalling.DeviceEvent
{
    public class DisconnectedDeviceEvent
    {
        public string ConnectionId { get; set; }

        public Guid DeviceId { get; set; }

        public List<ArtOfProgrammingType> Types { get; set; }
    }
}
