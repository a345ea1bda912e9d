using welreTix.netcore;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller.IDER
{
    public partial class IderSession
    {
        /// <summary>
        /// Little-endian bytes of value for an IDE-R message field: two bytes, or four when
        /// isInt is set.
        /// </summary>
        private static byte[] ConvertTo(int value, bool isInt = false)
        {
            return isInt ? BitConverter.GetBytes(value) : BitConverter.GetBytes((ushort)value);
        }

        /// <summary>
        /// Loads the session's client certificate (PKCS#12) from sslUrl; null when there is no
        /// address or it cannot be loaded.
        /// </summary>
        private async Task<X509Certificate> GetCertificate(string sslUrl)
        {
            if (string.IsNullOrEmpty(sslUrl))
                return null;
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    byte[] data = await client.GetByteArrayAsync(sslUrl);
                    return X509CertificateLoader.LoadPkcs12(data, null);
                }
            }
            catch (Exception e)
            {
                GlobalData.logger.LogError("IDER get certificate ex:" + e.Message);
                return null;
            }
        }
    }
}
