/*
 * Credential records: User is a name, password and domain; UserServices describes a service login
 * with a path, password or certificate, SNMP phrase and providers, and a blocked flag. ArtService
 * pairs an ArtOfProgrammingType with a service id.
 */
using welreTix.netcore.Controller.Recognizer.SNMP;
using welreTix.netcore.Enum;

namespace welreTix.netcore.Data.Vault
{
    public class User
    {
        public string UserNAme { get; set; }
        public string UserPassword { get; set; }
        public string UserDomain { get; set; }
    }

    public class UserServices
    {
        public string Path { get; set; }
        public string UserName { get; set; }
        public string Pwd { get; set; }
        public bool IsCertificate { get; set; }
        public string CertName { get; set; }
        public string DomainName { get; set; }
        public string Phrase { get; set; }
        public string PfType { get; set; }
        public bool IsBlocked { get; set; }
        public SNMPV3AuthenticationProvider? SnmpProvider { get; set; }
        public SNMPV3PrivacyProvider? SnmpPrivacyProvider { get; set; }
        public List<ArtService> Arts { get; set; }
    }
    public class ArtService
    {
        public ArtOfProgrammingType ArtOfProgrammingType { get; set; }
        public Guid ServiceId { get; set; }
    }
}
