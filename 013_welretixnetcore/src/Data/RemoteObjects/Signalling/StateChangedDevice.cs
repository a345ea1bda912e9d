/*
 * Reports a change in a device's state; every field except Message is nullable, so a message can
 * carry only the changes it sets.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class StateChangedDevice
    {
        public Guid? Id { get; set; }

        public bool? IsCredentialsChanged { get; set; }

        public bool? UserChanged { get; set; }

        public bool? ActivityChanged { get; set; }

        public Guid? UserId { get; set; }

        public string Message { get; set; }
    }
}
