using System;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;

namespace welreTix.netcore.Data.RemoteObjects
{
    /// <summary>
    /// The signalling room the backend opens for a remote session: the remote helper joins it
    /// by Url and Port as User (or UserId).
    /// </summary>
    public class RemoteRoom
    {
        public Guid DeviceId { get; set; }
        public Guid TicketId { get; set; }
        public Guid? UserId { get; set; }
        public string User { get; set; }
        public string Url { get; set; }
        public int Port { get; set; }
        public SessionsEnum Session { get; set; }
    }
}
