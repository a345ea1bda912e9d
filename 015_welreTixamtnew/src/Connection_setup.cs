/*
 * Builds a WS-Management connection to a device over HTTPS on port 16993 and checks that it works.
 * Both constructors set the address, choose Negotiate when krb is set or Digest with username and
 * password otherwise, then run Proxy_Check and Connection_Check. The second constructor also
 * attaches a client certificate picked from the personal stores by subject text. Connection_Check
 * calls Identify, so a constructor throws when the device cannot be reached or rejects the login.
 * Callers use the connection through the public wsmanClient field.
 */
using Intel.Management.Wsman;
using System;
using System.Security.Cryptography.X509Certificates;

namespace welreTix.amtnew
{
    public class Connection_setup
    {
        /// <summary>
        /// Set once in each constructor; it is ready for use only after the constructor returns
        /// without throwing.
        /// </summary>
        public IWsmanConnection wsmanClient;
        public Connection_setup(string ip, string username, string pwd, bool krb, MpsManager proxy)
        {
           
                wsmanClient = new WsmanConnection();
                // IPv6 literals are wrapped in square brackets so their colons are not read as a
                // port separator. Host names and IPv4 addresses are used as given.
                wsmanClient.Address = ValidateIP6(ip) ? "https://[" + ip + "]:16993/wsman" : "https://" + ip + ":16993/wsman";

                if (krb)
                {
                    // Negotiate leaves Username and Password unset, so username and pwd are not
                    // read and may be null.
                    wsmanClient.AuthenticationScheme = "Negotiate";
                }

                else
                {
                    var pwdstr = new System.Security.SecureString();
                    foreach (char c in pwd)
                        pwdstr.AppendChar(c);

                    wsmanClient.Username = username;
                    // pwd must not be null on this path, because CreatePassword iterates it; an
                    // empty pwd gives an empty SecureString.
                    wsmanClient.Password = CreatePassword(pwd);
                    wsmanClient.AuthenticationScheme = "Digest";

                }

                // Proxy_Check runs first, so any scheme change it makes is in place before
                // Identify sends a request.
                Proxy_Check(proxy);
                Connection_Check();
           
           
        }

        private System.Security.SecureString CreatePassword(string pwd)
        {
            var pwdstr = new System.Security.SecureString();
            foreach (char c in pwd)
                pwdstr.AppendChar(c);

            return pwdstr;
        }

        public Connection_setup(string ip, string username, string pwd, string clientcert, bool krb, MpsManager proxy)
        {
            wsmanClient = new WsmanConnection();
            wsmanClient.Address = ValidateIP6(ip) ? "https://[" + ip + "]:16993/wsman" : "https://" + ip + ":16993/wsman";
            // Only the first certificate of the collection is used. getCertFromStore throws rather
            // than returning an empty collection, so a non-empty name with no match makes the
            // constructor fail.
            wsmanClient.Options.ClientCertificate = !string.IsNullOrEmpty(clientcert) ? getCertFromStore(clientcert)[0] : null;

            if (krb)
            {
                wsmanClient.AuthenticationScheme = "Negotiate";
            }
            else
            {
                var pwdstr = new System.Security.SecureString();
                foreach (char c in pwd)
                    pwdstr.AppendChar(c);

                wsmanClient.Username = username;
                wsmanClient.Password = CreatePassword(pwd);
                wsmanClient.AuthenticationScheme = "Digest";

            }

            Proxy_Check(proxy);
            Connection_Check();
        }

        /// <summary>
        /// A null mps does nothing. Otherwise it logs the proxy settings and, when mps is disabled,
        /// enables it.
        /// </summary>
        private void Proxy_Check(MpsManager mps)
        {
            if (mps != null)
            {
                if (mps.Enabled)
                {
                    Console.WriteLine("MPS Enabled:{0} ", mps.Enabled);
                }
                else
                {
                    Console.WriteLine("MPS Enabled: False");
                    Console.WriteLine("Enabling Proxy now..");
                    mps.Enabled = true;
                    // When MPS was disabled, this replaces the scheme set above with digest,
                    // unless Negotiate was chosen.
                    if (wsmanClient.AuthenticationScheme != "Negotiate")
                        wsmanClient.AuthenticationScheme = "digest";
                }

                Console.WriteLine("HTTP Proxy: {0}", mps.HttpProxy);
                Console.WriteLine("SOCKS Proxy: {0}", mps.SocksProxy);
                foreach (string amtHost in mps.Hosts)
                {
                    Console.WriteLine("AMT Host:{0}", amtHost);
                }
            }
        }

        private void Connection_Check()
        {
            try
            {
                // Identify is the request that reaches the device here; its exception is logged
                // and rethrown to the constructor's caller.
                wsmanClient.Identify();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error Occurred in Wsman Connection!");
                throw ex;
            }
        }

        /// <summary>
        /// Returns the first certificate in the LocalMachine Root store whose Subject contains
        /// cnName, or null. Contains is a case-sensitive substring match, so "CN=abc" also matches
        /// "CN=abcd".
        /// </summary>
        private static X509Certificate2 GetCertificate(string cnName)
        {
            using X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            foreach (var cert in store.Certificates)
            {
                if (cert.Subject.Contains(cnName))
                {
                    return cert;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches the CurrentUser personal store, then the LocalMachine one, for certificates
        /// whose subject contains clientCert and whose enhanced key usage lists either of the two
        /// OIDs below. CurrentUser matches come first, which decides the certificate the
        /// constructor takes at index 0. A certificate listing both OIDs is added twice.
        /// </summary>
        static public X509CertificateCollection getCertFromStore(string clientCert)
        {
            X509CertificateCollection clientCerts = new X509CertificateCollection();

            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 cert in store.Certificates)
            {
                if (cert.Subject.Contains(clientCert))
                {
                    foreach (X509Extension ext2 in cert.Extensions)
                    {
                        if (ext2 is X509EnhancedKeyUsageExtension)
                        {
                            foreach (System.Security.Cryptography.Oid oid in ((X509EnhancedKeyUsageExtension)ext2).EnhancedKeyUsages)
                            {
                                if ((oid.Value == @"2.16.840.1.113741.1.2.1") || (oid.Value == @"2.16.840.1.113741.1.2.2"))
                                    clientCerts.Add(cert);
                            }
                        }
                    }
                }
            }
            store.Close();

            X509Store store2 = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store2.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 cert in store2.Certificates)
            {
                if (cert.Subject.Contains(clientCert))
                {
                    foreach (X509Extension ext2 in cert.Extensions)
                    {
                        if (ext2 is X509EnhancedKeyUsageExtension)
                        {
                            foreach (System.Security.Cryptography.Oid oid in ((X509EnhancedKeyUsageExtension)ext2).EnhancedKeyUsages)
                            {
                                if ((oid.Value == @"2.16.840.1.113741.1.2.1") || (oid.Value == @"2.16.840.1.113741.1.2.2"))
                                    clientCerts.Add(cert);
                            }
                        }
                    }
                }
            }
            store2.Close();
            // An empty result is turned into an exception, so callers never receive an empty
            // collection.
            if (clientCerts.Count < 1)
            {
                throw new Exception("Can not find appropriate certificate in certificate store");
            }
            else
            {
                return clientCerts;
            }
        }

        public static bool ValidateIP6(string ip)

        {

            // Uri.CheckHostName reports IPv6 only for IPv6 literals; names, IPv4 addresses and
            // unparseable text give false.
            if (Uri.CheckHostName(ip) == UriHostNameType.IPv6)

            {

                return true;

            }
            return false;


        }
    }
}
