/*
 * Encrypts and decrypts strings with a 2048-bit RSA key kept in a named key container in the
 * machine key store. Ciphertext is passed around as Base64 text. Every expected failure, including
 * bad Base64, empty input or a failed cipher operation, returns null instead of throwing.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace welreTix.client.Converter
{
    public static class KeyConverter
    {
        public static string EncryptString(string plainText, string key)
        {
            // Naming a container makes the provider reuse the key stored under that name, or
            // create and keep a new one. Decryption therefore needs the same key name on the same
            // machine.
            RSACryptoServiceProvider RSA= new RSACryptoServiceProvider(2048,new CspParameters() { Flags = CspProviderFlags.UseMachineKeyStore, KeyContainerName=key });
            var _plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            // An empty string yields null rather than an encrypted empty value.
            if(_plainTextBytes== null || _plainTextBytes.Length == 0) { return null; }
            byte[] tmpBytes = null;
            try
            {
                // Passing false selects PKCS#1 v1.5 padding, which limits a 2048-bit key to 245
                // plaintext bytes. Longer UTF-8 input throws here and returns null.
                tmpBytes = RSA.Encrypt(_plainTextBytes, false);
            }
            catch { return null; }
            if (tmpBytes == null || tmpBytes.Length == 0) { return null; }
            return Convert.ToBase64String(tmpBytes);
        }
        public static string DecryptString(string text, string key)
        {
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(2048, new CspParameters() { Flags = CspProviderFlags.UseMachineKeyStore, KeyContainerName = key });
            byte[] _bytText = null;
            try
            {
                // Text that is not valid Base64 returns null.
                _bytText = Convert.FromBase64String(text);
            }
            catch { return null; }
            if (_bytText == null || _bytText.Length == 0) { return null; }
            byte[] tmpBytes = null;
            try
            {
                // Must use the same padding flag as EncryptString. A wrong key or damaged data
                // throws here and returns null.
                tmpBytes = RSA.Decrypt(_bytText, false);
            }
            catch { return null; }
            if (tmpBytes == null || tmpBytes.Length == 0) { return null; }
            return Encoding.UTF8.GetString(tmpBytes);
        }
    }
}
