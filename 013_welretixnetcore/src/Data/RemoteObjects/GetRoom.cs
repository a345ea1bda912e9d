using System;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;

namespace welreTix.netcore.Data.RemoteObjects
{
    /// <summary>
    /// Asks the backend for a remote-session room of a device for a ticket.
    /// </summary>
    public class GetRoom
    {
        public Guid DeviceId { get; set; }
        public Guid TicketId { get; set; }
        public bool IsReboot { get; set; }
        public SessionsEnum? Session { get; set; }
    }
}
