/*
 * Event data for a cancelled task, naming the device, the task and the user, with an error text.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class CancledTaskEventArgs : EventArgs
    {
        public Guid DeviceId { get; set; }

        public Guid TaskId { get; set; }

        public Guid UserId { get; set; }

        public string Error { get; set; }
    }
}
