/*
 * Event data for one device: its Guid, address string, and ISOnlice and IsKvm flags, all freely
 * settable.
 */
using System;

namespace welreTix.netcore.Listener.WebSocketStreamingFolder
{
    public class ChangerEventArgs : EventArgs
    {
        public Guid DeviceId { get; set; }
        public String IPAddress { get; set; }
        public bool ISOnlice { get; set; }
        public bool IsKvm { get; set; }
    }
}
