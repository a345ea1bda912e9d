/*
 * Start checks local prerequisites and, when they hold, signs over two nonces with a certificate.
 * It gets a SollalorResult from GetData, makes sure state independence is enabled on a HECIClass,
 * and reads the local admin credentials. It opens a connection with those credentials, takes a
 * nonce from that connection, makes a fresh random one and loads the certificate stored in the
 * result. It returns true only when GetSignature is reached; every other path returns false.
 */
using System;
using Intel.Management.Mei;
using System.Security;
using System.Security.Cryptography;
using Intel.Manageability;
using System.Security.Cryptography.X509Certificates;

namespace welreTix.amtnew
{
    partial class AuthManagerController
    {
        internal bool Start(bool act, string hash, bool isAcm)
        {
            SollalorResult result = GetData(act, hash, isAcm);
            if (result != null)
            {

                HECIClass heciClass = new HECIClass();  //  Gets the security information of the current Admin User/Login   
                heciClass.Init(HECIClass.WatchDogGuid);
                // If state independence is off, enabling it is tried. Either way the class is
                // reinitialised with DeInit then Init(), and a failed enable returns false.
                if (!heciClass.QueryStateIndependence())
                {
                    if (!heciClass.EnableStateIndependence())
                    {
                        heciClass.DeInit();
                        heciClass.Init();
                        return false;

                    }
                    else
                    {
                        heciClass.DeInit();
                        heciClass.Init();
                    }
                }

                heciClass.GetLocalAdminCredentials(out string username, out SecureString password);

                // password.Length is read only when username is non-empty, so
                // GetLocalAdminCredentials must set password whenever it returns a username.
                if ((!String.IsNullOrEmpty(username) && password.Length > 0))   //if user data is present, making connection
                {
                    ConnectionInfoEX connectionInfoEX = null;
                    try
                    {
                        connectionInfoEX = GetConnection(username, password);

                    }
                    catch
                    {
                        // The retry is not guarded, so an exception from the second attempt
                        // propagates out of Start.
                        connectionInfoEX = GetConnection(username, password);
                    }

                    if (connectionInfoEX != null)
                    {
                        MeDevice mEDevice = new MeDevice();

                        string nonce = GetNonce(connectionInfoEX); //get MEBX Nonce

                        string mcNonce = GEtMCNonce(); //get MCNonce

                        X509Certificate2 x509 = GetCert(result.AdminData.Certificate, result.AdminData.CertPassword);


                        // GetRSAPrivateKey is null when the certificate carries no RSA private
                        // key, so a certificate without its key makes Start return false.
                        if ((x509 != null) && (nonce != null) && ((x509.GetRSAPrivateKey() != null)))
                        {
                            // The signature is not kept; reaching this call is what makes Start
                            // return true.
                            GetSignature(x509, mcNonce, nonce);

                            return true;
                        }

                    }
                }
            }
            else
            {
                return false;
            }

            return false;

        }

        private string GEtMCNonce()
        {
            // 20 random bytes encode to a 28-character Base64 string: 6 full 3-byte groups plus 2
            // leftover bytes padded to a seventh group of 4 characters.
            Byte[] randomNumber = new Byte[20];
            RandomNumberGenerator Gen = RandomNumberGenerator.Create();
            Gen.GetBytes(randomNumber);
            return Convert.ToBase64String(randomNumber);
        }
    }
    public class GetAdminData
    {
        public byte[] Certificate { get; set; }
        public byte[] CertPassword { get; set; }
    }



    public class SollalorResult
    {
        public GetAdminData AdminData { get; set; }
        public byte[] PWD { get; set; }
        public bool Type { get; set; }
    }
}
