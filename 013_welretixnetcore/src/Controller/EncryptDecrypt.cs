/*
 * Encrypts and decrypts text with AES under a key made from a password by SHA-256, producing
 * Base64 text or raw bytes. A fixed marker is put in front of the text before encryption, and
 * decryption returns the text only if that marker is present, after removing it. Encrypt and
 * Decrypt log any failure through GlobalData.logger and return null. In the string-returning
 * methods, that null makes the next call throw, and the catch block returns an empty string. All
 * work runs synchronously, and each result is wrapped in an already completed Task.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Controller
{
    public static class EncryptDecrypt
    {
        /// <summary>
        /// The decrypted text must start with this marker. A wrong password that still produces
        /// valid padding then yields an empty string instead of garbage.
        /// </summary>
        private const string START_PADDING = "welreTix-Code";

        public static Task<string> EncryptStringAsync(string password, string data)
        {
            try
            {
                var keys = GetKey(password);
                // Example: data "abc" becomes the 16 UTF-8 bytes of "welreTix-Codeabc". PKCS7 adds
                // a full block, giving 32 ciphertext bytes, which is 44 Base64 characters.
                byte[] bData = Encoding.UTF8.GetBytes(START_PADDING + data);
                var encrypt = Encrypt(keys, bData);
                return Task.FromResult(Convert.ToBase64String(encrypt, 0, encrypt.Length));
            }
            catch (Exception)
            {
                return Task.FromResult(string.Empty);
            }
        }
        public static Task<byte[]> EncryptBytesAsync(string password, string data)
        {
            try
            {
                var keys = GetKey(password);
                byte[] bData = Encoding.UTF8.GetBytes(START_PADDING + data);
                return Task.FromResult(Encrypt(keys, bData));
            }
            catch (Exception)
            {
                return null;
            }
        }


        public static Task<string> DecryptStringAsync(string password, string data)
        {
            try
            {
                var keys = GetKey(password);
                byte[] bData = Convert.FromBase64String(data);
                var decrypt = Decrypt(keys, bData);
                var sData = Encoding.UTF8.GetString(decrypt);
                // The marker check is the only test that the password was right.
                if (!sData.StartsWith(START_PADDING))
                {
                    return Task.FromResult(string.Empty);
                }
                return Task.FromResult(sData.Substring(START_PADDING.Length));
            }
            catch (Exception)
            {
                return Task.FromResult(string.Empty);
            }
        }

        /// <summary>
        /// Takes raw ciphertext as produced by EncryptBytesAsync and applies the same marker check
        /// as DecryptStringAsync.
        /// </summary>
        public static Task<string> DecryptBytesAsync(string password, byte[] data)
        {
            try
            {
                var keys = GetKey(password);
                var decrypt = Decrypt(keys, data);
               var  sData = Encoding.UTF8.GetString(decrypt);
                if (!sData.StartsWith(START_PADDING))
                {
                    return Task.FromResult(string.Empty);
                }
                return Task.FromResult(sData.Substring(START_PADDING.Length));
            }
            catch (Exception)
            {
                return Task.FromResult(string.Empty);
            }
        }

        private static byte[] Encrypt(byte[] keys, byte[] data)
        {
            try
            {
                using (Aes aesAlg = Aes.Create())
                {
                    aesAlg.Key = keys;
                    aesAlg.Mode = CipherMode.ECB;
                    // ECB uses no IV, so only the key is needed to reverse this in Decrypt.
                    return aesAlg.EncryptEcb(data, PaddingMode.PKCS7);
                }
            }
            catch (Exception ex)
            {
                welreTix.netcore.GlobalData.logger.LogError("Encrypt: " + ex?.ToString());
                return null;
            }
        }

        private static byte[] Decrypt(byte[] keys, byte[] data)
        {
            try
            {
                using (Aes aesAlg = Aes.Create())
                {
                    aesAlg.Key = keys;
                    aesAlg.Mode = CipherMode.ECB;
                    // With a wrong key, removing the padding usually throws, and this method then
                    // returns null.
                    return aesAlg.DecryptEcb(data, PaddingMode.PKCS7);
                }
            }
            catch (Exception ex)
            {
                welreTix.netcore.GlobalData.logger.LogError("Decrypt: " + ex?.ToString());

                return null;
            }

        }

        /// <summary>
        /// SHA-256 always gives 32 bytes, so every password, including an empty one, becomes a
        /// 256-bit AES key.
        /// </summary>
        private static byte[] GetKey(string password)
        {
            using (var hashAlgorithm = SHA256.Create())
            {
                return hashAlgorithm.ComputeHash(Encoding.UTF8.GetBytes(password));
            }
        }
    }
}
