/*
 * Requests the sessions room for a device and a task on behalf of a user, with a URL and a session
 * kind.
 */
using System;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;

namespace welreTix.netcore.Data.RemoteObjects.WebSocketsModel
{
    public class GetSessionsRoom
    {
        public Guid DeviceId { get; set; }

        public string Url { get; set; }

        public Guid TaskId { get; set; }

        public Guid UserId { get; set; }

        public SessionsEnum Session { get; set; }
    }
}
