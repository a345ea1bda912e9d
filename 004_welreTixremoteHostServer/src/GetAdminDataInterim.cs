/*
 * Holds the encrypted certificate and its password inside GetAdminData; GetCert decrypts both.
 */
namespace welreTix.remoteHostServer
{
    public class GetAdminDataInterim
    {
        public byte[] Certificate { get; set; }
        public byte[] CertPassword { get; set; }
    }
}
