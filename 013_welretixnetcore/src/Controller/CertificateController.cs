/*
 * Removes or tests certificates in the Root store by friendly name, searching the local machine
 * store first and the current user store second. RemoveCertificate deletes the first match it
 * finds and stops there. CheckCertificate reloads a matching certificate with a password derived
 * from certPwd. When the machine store gives no answer, CheckCertificate hands over to
 * TryCheckFromUser and returns its result unchanged.
 */
using welreTix.netcore.Data.Vault;
using System.Security.Cryptography.X509Certificates;
using NLog;
using Microsoft.Win32;
using welreTix.netcore.DeviceInfo.HardwareLibrary;

namespace welreTix.netcore.Controller;
public class CertificateController
{
    /// <summary>
    /// Returns true when a match is removed and the store closes. Returns false when closing throws
    /// or when the user store cannot be opened. Also returns true when neither store holds that
    /// friendly name. Exceptions from store.Remove are not caught here.
    /// </summary>
    public bool RemoveCertificate(string certificateName)
    {
        using (X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
        {
            // Opening the machine store for writing can fail, for example without enough rights.
            // The failure is swallowed, and the IsOpen check below decides whether this store is
            // searched at all.
            try
            {
                store.Open(OpenFlags.ReadWrite);
            }
            catch { }
                

            if (store.IsOpen)
            {
                // Only the first certificate whose FriendlyName equals certificateName is kept, so
                // later duplicates stay in the store.
                X509Certificate2 remove = null;
                foreach (X509Certificate2 certificate in store.Certificates)
                {
                    if (certificate.FriendlyName == certificateName)
                    {
                        remove = certificate;
                        break;
                    }
                }
                if(remove != null)
                {
                    store.Remove(remove);
                    try
                    {
                        store.Close();
                        return true;
                    }
                    catch
                    {
                        return false;
                    };
                }
            }
        }
       
        using (X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
        {

            try
            {
                store.Open(OpenFlags.ReadWrite);
            }
            catch
            {
                return false;
            };

            if (store.IsOpen)
            {
                X509Certificate2 remove = null;
                foreach (X509Certificate2 certificate in store.Certificates)
                {
                    if (certificate.FriendlyName == certificateName)
                    {
                        remove = certificate;
                        break;
                    }
                }
                if (remove != null)
                {
                    store.Remove(remove);
                    try
                    {
                        store.Close();
                        return true;
                    }
                    catch
                    {
                        return false;
                    };
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Returns true when a matching certificate reloads with the derived password. Returns null
    /// when reloading throws in either store or when the user store cannot be opened. Returns false
    /// when the user store opens but produces neither result. A null certPwd skips every match, so
    /// the answer then comes from the user store.
    /// </summary>
    public bool? CheckCertificate(string certificateName, byte[] certPwd)
    {
        using (X509Store store = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
        {
            try
            {

                store.Open(OpenFlags.ReadOnly);


            }
            catch
            {
                if(store.IsOpen) store.Close();
                return TryCheckFromUser(certificateName, certPwd);
            }
            
            if (store.IsOpen)
            {
                // Null means no answer yet and sends the search on to the user store; true or
                // false ends the search here.
                bool? found = null;
                foreach (X509Certificate2 certificate in store.Certificates)
                {
                    if (certificate.FriendlyName == certificateName)
                    {
                        if (certPwd != null)
                        {
                            // The password is the string Utils.DecryptKey returns for certPwd and
                            // the fixed label, and it is recomputed for each matching certificate.
                            string key = welreTix.netcore.DeviceInfo.HardwareLibrary.Utils.DecryptKey(certPwd, "AgentDeviceKey");
                            try
                            {
                                // The test is to rebuild the certificate from its raw bytes with
                                // this password and export it as PFX; any exception counts as
                                // failure.
                                var myCert = new X509Certificate2(certificate.RawData, key );
                                var test = myCert.Export(X509ContentType.Pfx);

                                if (test != null)
                                {
                                    found =  true;
                                    break;
                                }
                            }
                            catch
                            {
                                found = false;
                                break;
                            }
                        }

                    }
                }
                try
                {
                    store.Close();
                }
                catch { }

                if (found == null)
                {
                    return TryCheckFromUser(certificateName, certPwd);
                }
                else
                {
                    // A failure in the machine store comes back as null rather than false, the
                    // same value a reload failure in the user store produces.
                    return found.Value ? true : null;
                }

            }

            return TryCheckFromUser(certificateName, certPwd);
            
        }
        
    }

    private bool? TryCheckFromUser(string certificateName, byte[] certPwd)
    {
        using (X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
        {
            try
            {

                store.Open(OpenFlags.ReadOnly);


            }
            catch 
            {
                if (store.IsOpen) store.Close();
                return null;
            }

            if (store.IsOpen)
            {
                // Starts at false rather than null, so no match here yields false, while a reload
                // exception yields null.
                bool? found = false;
                foreach (X509Certificate2 certificate in store.Certificates)
                {
                    if (certificate.FriendlyName == certificateName)
                    {
                        if (certPwd != null)
                        {
                            string key = welreTix.netcore.DeviceInfo.HardwareLibrary.Utils.DecryptKey(certPwd, "AgentDeviceKey");
                            try
                            {
                                var myCert = new X509Certificate2(certificate.RawData, key);
                                var test = myCert.Export(X509ContentType.Pfx);

                                if (test != null)
                                {
                                    found = true;
                                    break;
                                }
                            }
                            catch
                            {
                                found = null;
                                break;
                            }
                        }

                    }
                }
                try
                {
                    store.Close();
                }
                catch { }
                return found;

            }

            return null;

        }
    }


    public async Task<Guid?> CreateCertificates(CertificateType type	)
    {
        return null;
    }
}
