namespace welreTix.netcore.Data.Vault
{
    public class CertificateSOLLALOR
    {
        public CertificateType CertificateType { get; set; }
        public string DeviceToken { get; set; }
    }
}
