/*
 * Lists the certificate kinds as named values, with All as the last one.
 */
namespace welreTix.netcore.Data.Vault;

public enum CertificateType
{
    AmtAuth,
    SshAuth,
    MPSCert,
    OfflineGateway,
    FTU,
    All
}
