/*
 * Links a gateway, an idiom and a device by their ids, with a boolean ChangeState flag.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Signalling.DeviceEvent
{
    public class NotSendedChangedIdioms
    {
        public Guid GatewayId { get; set; }

        public Guid IdiomId { get; set; }

        public Guid DeviceId { get; set; }

        public bool ChangeState { get; set; }
    }
}
