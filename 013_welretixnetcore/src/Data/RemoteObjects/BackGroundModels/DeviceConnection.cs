/*
 * Holds the credential data for one device connection: a domain id, the allowed user names, a user
 * id and password, an admin flag and a raw byte sequence.
 */
using System.Collections.Generic;

namespace welreTix.netcore.Data.RemoteObjects.BackGroundModels
{
    public class DeviceConnection
    {
        public string DomainId { get; set; }

        public List<string> AllowedUsers { get; set; }

        public string UserId { get; set; }

        public string Password { get; set; }

        public bool IsAdmin { get; set; }

        public byte[] Sequence { get; set; }
    }
}
