using System;

namespace welreTix.netcore.Data.RemoteObjects
{
    /// <summary>
    /// Identifies a remote session by device and ticket (same shape as the remote helper's Room).
    /// </summary>
    public class Room
    {
        public Guid DeviceId { get; set; }
        public Guid TicketId { get; set; }
        public bool UnMuted { get; set; }
    }
}
