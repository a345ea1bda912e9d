/*
 * Installs a certificate file from the service folder into the LocalMachine Root store and removes
 * it again. Store lookups match any certificate whose subject contains the given name as a
 * substring. Set loads the file only when no such certificate is present yet. Remove deletes the
 * store entry before the file, so the file stays when nothing in the store matched.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using System.IO;
using welreTix.netcore;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary
{
    public class CertificateConnector
    {
        /// <summary>
        /// Fixed path of the certificate file that Set installs and Remove deletes, built with a
        /// Windows backslash separator.
        /// </summary>
        private string _name = GlobalData.ServiceFolder + "\\m4agent.cer";

        public bool IsExist()
        {
            return File.Exists(_name);
        }

        public bool IsExistInStore(string certName)
        {
            using (X509Store st = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
            {
                st.Open(OpenFlags.ReadOnly);
                foreach (X509Certificate2 cert in st.Certificates)
                {
                    // Returns on the first subject containing certName, so a short name can match
                    // several different certificates.
                    if (cert.Subject.Contains(certName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tri-state result: true when the certificate is in the store afterwards (added now or
        /// already there), false when the file is missing or the store write throws, null when the
        /// file can't be loaded.
        /// </summary>
        public bool? Set(string certName)
        {
            if (IsExist())
            {
                if(!IsExistInStore(certName))
                {
                    X509Certificate cert = null;
                    try
                    {
                        cert =  X509Certificate.CreateFromCertFile(_name);
                    }
                    catch (Exception ex)
                    {
                       GlobalData.logger.LogError("Certificate load err ex:" + ex.Message);
                        return null;
                    }
                    if (cert != null)
                    {
                        try
                        {
                            using (X509Store st = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
                            {
                                // Adding needs ReadWrite; an exception from opening or adding
                                // lands in the catch below and gives false.
                                st.Open(OpenFlags.ReadWrite);
                                st.Add(new X509Certificate2(cert));
                            }
                            return true;
                        }
                        catch (Exception ex)
                        {
                            GlobalData.logger.LogError("Certificate open err ex:" + ex.Message);
                            return false;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }
        public bool Remove(string certName)
        {
            using (X509Store st = new X509Store(StoreName.Root, StoreLocation.LocalMachine))
            {
                X509Certificate2 ret = null;
                st.Open(OpenFlags.ReadWrite);
                foreach (X509Certificate2 cert in st.Certificates)
                {
                    if (cert.Subject.Contains(certName))
                    {
                        ret = cert;
                        // Only the first match is removed, even if more subjects contain certName.
                        break;
                    }
                }
                if (ret != null)
                {
                    st.Remove(ret);
                }
                else
                {
                    // Nothing matched, so the method returns before the file is touched.
                    return false;
                }
            }
            try
            {
                // A failure to delete the file is ignored; the store removal already counts as
                // success.
                File.Delete(_name);
            }
            catch (Exception)
            {
            }
            return true;
        }
    }
}
