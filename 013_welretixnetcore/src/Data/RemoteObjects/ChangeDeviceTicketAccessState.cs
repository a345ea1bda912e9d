/*
 * Carries a request to change a device's access type within a task, with nullable start and end
 * times.
 */
using welreTix.netcore.WebAPI;
using System;

namespace welreTix.netcore.Data.RemoteObjects
{
    public class ChangeDeviceTicketAccessState
    {
        public Guid TaskId { get; set; }
        public Guid DeviceId { get; set; }
        public AccessType NewType { get; set; }
        public DateTimeOffset? AccessFrom { get; set; }
        public DateTimeOffset? AccessTo { get; set; }
    }
}
