using System;
using System.ComponentModel.DataAnnotations;

namespace welreTix.netcore.Data.Vault
{
    public class CertificatePassword
    {
        [Required]
        public string CertificateName { get; set; }

        [Required]
        public byte[] Password { get; set; }

        public Guid? DeviceId { get; set; }
    }
}
