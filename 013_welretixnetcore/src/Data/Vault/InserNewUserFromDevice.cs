using welreTix.netcore.Enum;
using welreTix.netcore.Controller.Recognizer.SNMP;
using System.ComponentModel.DataAnnotations;

namespace welreTix.netcore.Data.Vault
{
    /// <summary>
    /// Request to add a user found on a device. Art is optional and names the known service type
    /// when it is set.
    /// </summary>
    public class InserNewUserFromDevice
    {
        [Required]
        public NewUserCertDto User { get; set; }
        /// <summary>
        /// Known serviceType 
        /// </summary>
        public ArtOfProgrammingType? Art { get; set; }
    }

    /// <summary>
    /// Creds and Certificate are alternative ways to authenticate. Either one may be null.
    /// </summary>
    public class NewUserCertDto
    {
        public ServiceForGoDto[] ServiceForGoDtos { get; set; }
        public bool IsAdmin { get; set; }
        public List<Guid> ServiceIds { get; set; }
        public string DomainName { get; set; }
        [Required]
        public string UserName { get; set; }
        public CredentialsBase Creds { get; set; }
        public CertificateModel Certificate { get; set; }
    }

    public class ServiceForGoDto
    {
        [Required]
        /// <summary>
        /// Indicates the monitoring target type for this configuration or job
        /// </summary>
        public ArtOfProgrammingType Type { get; set; }
        /// <summary>
        /// Descriptive Name or label for the entity this configuration applies to
        /// </summary>
        [Required]
        public string Description { get; set; }
        /// <summary>
        /// Use ServiceType.SecureCredential for newly created secure services.
        /// </summary>
        [Required]
        public ServiceType TypeOfSource { get; set; }
        /// <summary> Target IP address URL or UNC path for the monitored service, if applicable
        /// </summary>
        public string Url { get; set; }
    }
}
