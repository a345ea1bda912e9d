using System;
using System.Collections.Generic;

namespace welreTix.netcore.Data.Vault
{
    public class CertificateForClientSideAuth
    {
        public Guid CertificateId { get; set; }
        public string CertificateName { get; set; }
        public byte[] PFX { get; set; }
        public bool? CreateNewPassword { get; set; }
    }
    public class CertificateNameForClientSideAuth
    {
        public Guid CertificateId { get; set; }
        public string Name { get; set; }
        public string CertPassword { get; set; }
        public BasicAuth BasicAuth { get; set; }
    }

    public class BasicAuth
    {
        public List<string> IpAddress { get; set; }
        public byte[] Password { get; set; }
        public string UserName { get; set; }
    }
}
