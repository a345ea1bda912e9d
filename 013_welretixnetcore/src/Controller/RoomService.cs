/*
 * Plain property container for a remote session target: name, domain and password, device and task
 * IDs, user ID, URL, port and the session kind.
 */
using welreTix.netcore.Data.RemoteObjects;

namespace welreTix.netcore.Controller
{
    public class RoomService
    {
        public string Name { get; set; }

        public string DomainName { get; set; }

        public string Password { get; set; }

        public Guid DeviceId { get; set; }

        public Guid TaskId { get; set; }

        public string UserId { get; set; }

        public string Url { get; set; }

        public int Port { get; set; }
        public RemoteEnums.SessionsEnum Sessions { get; set; }
    }
}
