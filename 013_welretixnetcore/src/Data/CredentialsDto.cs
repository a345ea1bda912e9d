/*
 * Login data for one device: user name, password, domain and IP address, plus ArtId as an
 * ArtOfProgrammingType and ArtTypeId as a Guid.
 */
using System;

namespace welreTix.netcore.Data
{
    public class CredentialsDto
    {
        public Guid DeviceId { get; set; }
        public welreTix.netcore.Enum.ArtOfProgrammingType ArtId { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DomainName { get; set; }
        public string IPAddress { get; set; }
        public Guid ArtTypeId { get; set; }
    }
}
