/*
 * Links a device, an idiom and a user by their ids.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class NotSendedChangedCredentials
    {
        public Guid DeviceId { get; set; }

        public Guid IdiomId { get; set; }

        public Guid UserId { get; set; }
    }
}
