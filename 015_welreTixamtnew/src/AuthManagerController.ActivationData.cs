using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Intel.Manageability;
using Intel.Management.Wsman;

namespace welreTix.amtnew
{
    /// <summary>
    /// The data side of AuthManagerController: activation data, the local AMT connection, the
    /// device's configuration nonce, the certificate and the signature over both nonces.
    /// </summary>
    partial class AuthManagerController
    {
        /// <summary>
        /// Reads the activation data the agent leaves for this tool in the service folder
        /// (amtAdminData.json). Null when nothing is to be activated, when there is no data, or
        /// when it is for the other control mode.
        /// </summary>
        private SollalorResult GetData(bool act, string hash, bool isAcm)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity", "amtAdminData.json");
            if (!act || !File.Exists(path))
            {
                return null;
            }

            SollalorResult result = JsonSerializer.Deserialize<SollalorResult>(File.ReadAllText(path));
            if (result == null || result.AdminData == null || result.Type != isAcm)
            {
                return null;
            }
            return result;
        }

        /// <summary>
        /// Opens a connection to this machine's AMT with the given account; throws when the device
        /// refuses it.
        /// </summary>
        private ConnectionInfoEX GetConnection(string username, SecureString password)
        {
            ConnectionInfoEX connectionInfo = new ConnectionInfoEX(Environment.MachineName, username, password);
            AMTInstanceFactory.CreateEX(connectionInfo);
            return connectionInfo;
        }

        /// <summary>
        /// The configuration nonce of the host based setup service, Base64.
        /// </summary>
        private string GetNonce(ConnectionInfoEX connectionInfo)
        {
            WsmanConnection wsmanConnection = new WsmanConnection();
            wsmanConnection.Address = (Connection_setup.ValidateIP6(connectionInfo.Host) ? "http://[" + connectionInfo.Host + "]" : "http://" + connectionInfo.Host) + ":16992/wsman";
            wsmanConnection.Username = connectionInfo.UserName;
            wsmanConnection.Password = connectionInfo.Password;
            wsmanConnection.AuthenticationScheme = "Digest";
            IManagedInstance setupService = wsmanConnection.NewReference("SELECT * FROM IPS_HostBasedSetupService WHERE Name='Intel(r) AMT Host Based Setup Service'").Get();
            return setupService.GetProperty("ConfigurationNonce")?.ToString();
        }

        /// <summary>
        /// The provisioning certificate with its private key; null when it cannot be opened.
        /// </summary>
        private X509Certificate2 GetCert(byte[] certificate, byte[] certPassword)
        {
            try
            {
                return new X509Certificate2(certificate, certPassword == null ? null : Encoding.UTF8.GetString(certPassword), X509KeyStorageFlags.Exportable);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Signs the device nonce followed by the MC nonce with the certificate key (SHA-256, PKCS#1),
        /// Base64.
        /// </summary>
        private string GetSignature(X509Certificate2 x509, string mcNonce, string nonce)
        {
            byte[] data = Convert.FromBase64String(nonce).Concat(Convert.FromBase64String(mcNonce)).ToArray();
            using RSA rsa = x509.GetRSAPrivateKey();
            return Convert.ToBase64String(rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }
    }
}
