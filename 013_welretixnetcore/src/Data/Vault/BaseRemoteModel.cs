using welreTix.netcore.Controller.Recognizer.SNMP;
using welreTix.netcore.Enum;
using System.ComponentModel.DataAnnotations;

namespace welreTix.netcore.Data.Vault
{
    /// <summary>
    /// Connection and identity data for a remote device. Cred covers more than logins: it also
    /// holds SNMP and ping credentials.
    /// </summary>
    public class BaseRemoteModel
    {
        public CertificateModel Certificate { get; set; }
        /// <summary>
        /// As of time also SNMP/PING
        /// </summary>        
        public CredentialsBase Cred { get; set; }
        public string Name { get; set; }
        public string DomaneName { get; set; }
        /// <summary>
        /// Ip4 Address
        /// </summary>
        public string Ip { get; set; }
        public string Mac { get; set; }
        /// <summary>
        /// If device got its Ip-Address from DHCP
        /// </summary>
        public bool IsDhcp { get; set; }
        /// <summary>
        /// for DeploymentProcess-Device
        /// </summary>
        public bool IsAdmin { get; set; }
        public ForDeploy ToDeploy { get; set; }
        /// <summary>
        /// Which arts of Jobs are set to run on this device
        /// </summary>
        public List<ArtOfProgrammingType> Arts { get; set; }
        /// <summary>
        /// 0 = master, 1 = Windows
        /// </summary>
        public int Type { get; set; }
    }
    public class ForDeploy
    {
        /// <summary>
        /// Both values are nullable, so null means that no state has been reported yet.
        /// </summary>
        public int? CurrentStateGateway { get; set; }
        public int? CurrentState { get; set; }
    }
    public class CertificateModel
    {
        public string Path { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// as of time get und set using Subject
        /// </summary>
        [Required]
        public string Name { get; set; }
        public string Subject { get; set; }
        public List<string> Oids { get; set; }
        public DateTime? Expiration { get; set; }
    }

    /// <summary>
    /// Password is required. Phrase and the two SNMPv3 providers apply only to SNMP credentials and
    /// may be null otherwise.
    /// </summary>
    public class CredentialsBase
    {
        /// <summary>
        /// Devicestyled Password
        /// </summary>
        [Required]
        public string Password { get; set; }
        /// <summary>
        /// SNMP-Credentials
        /// </summary>
        public string Phrase { get; set; }
        public SNMPV3AuthenticationProvider? SNMPV3AuthenticationProvider { get; set; }
        public SNMPV3PrivacyProvider? SNMPV3PrivacyProvider { get; set; }
    }
}
