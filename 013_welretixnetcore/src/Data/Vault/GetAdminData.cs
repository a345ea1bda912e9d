/*
 * Certificate data sent with a signature and an encrypted nonce; GetNonce and CertData.GetHash
 * both decrypt through Utils.DecryptKey under the same key name.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using System.IO.Compression;

namespace welreTix.netcore.Data.Vault
{
    public class GetAdminData
    {
        public List<CertData> CertData { get; set; }
        public string Signature { get; set; }
        public byte[] Nonce { get; set; }
        public string GetNonce()
        {
            return Utils.DecryptKey(Nonce, "AgentDeviceKey");
        }
    }

    public class CertData
    {
        public string CertHash { get; set; } // Can be hash or FingerPrint, as of Time is Hash
        public string CertFingerPrint { get; set; }
        public bool IsRoot { get; set; }

        public string GetHash()
        {
            // Steps: Base64-decode CertHash, decrypt to a string, take its UTF-8 bytes, gunzip
            // them, then Base64-encode the result; the decrypted text's UTF-8 bytes must form a
            // gzip stream.
            var result = Decompress(System.Text.Encoding.UTF8.GetBytes(Utils.DecryptKey(Convert.FromBase64String(this.CertHash), "AgentDeviceKey")));
            var hashString = Convert.ToBase64String(result);
            return hashString;
        }
        /// <summary>
        /// Copies the whole decompressed stream into memory; the nested usings dispose all three
        /// streams after ToArray has made the copy.
        /// </summary>
        private byte[] Decompress(byte[] compressedData)
        {
            using (var memoryStream = new MemoryStream(compressedData))
            {
                using (var gzipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                {
                    using (var resultStream = new MemoryStream())
                    {
                        gzipStream.CopyTo(resultStream);
                        return resultStream.ToArray();
                    }
                }
            }
        }
    }

    internal class InitData
    {
    }
}
