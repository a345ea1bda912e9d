/*
 * Updates a room for a device and a ticket with the session kind and a repeat flag.
 */
using System;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;

namespace welreTix.netcore.Data.RemoteObjects
{
    public class UpdateRoom
    {
        public Guid DeviceId { get; set; }

        public Guid TicketId { get; set; }

        public SessionsEnum Session { get; set; }

        public bool IsRepeat { get; set; }
    }
}
