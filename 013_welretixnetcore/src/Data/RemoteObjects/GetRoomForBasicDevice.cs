using System;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;

namespace welreTix.netcore.Data.RemoteObjects
{
    /// <summary>
    /// Asks for a remote-session room of a basic device (one the agent reaches for the backend) for a ticket.
    /// </summary>
    public class GetRoomForBasicDevice
    {
        public Guid DeviceId { get; set; }
        public Guid TicketId { get; set; }
        public bool IsReboot { get; set; }
        public SessionsEnum? Session { get; set; }
    }
}
