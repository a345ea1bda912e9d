using System;
using System.Security.Cryptography;
using System.Text;

namespace welreTix.amtnew
{
    class Helper
    {
        internal static string GetPassword(string pwd)
        {

            try
            {
                // Invalid Base64, or any error from the 2048 fallback in the catch below, makes
                // the method return an empty string.
                byte[] array = Convert.FromBase64String(pwd);
                
                string pw = null;
                try
                {

                    pw = DecryptKeyPart(array, "AgentDeviceKey");
                }
                catch (Exception)
                {
                    // An exception from the 1024 attempt goes straight to the 2048 attempt without
                    // catching its exceptions, but the outer catch maps them to "".
                    return DecryptKeyPart(array, "AgentDeviceKey", 2048);
                }
                // DecryptKeyPart throws and never returns null on a bad block, so this fallback is
                // reached only when the first attempt gives null.
                if (pw == null)
                {
                    try
                    {
                        return DecryptKeyPart(array, "AgentDeviceKey", 2048);
                    }
                    catch (Exception)
                    {
                    }

                }
                return pw;
            }
            catch
            {
                return "";
            }

        }

        private static string DecryptKeyPart(byte[] array, string v, int cipher = 1024)
        {
            // The block size is cipher / 8 bytes. For example, with 1024, 256 bytes of input
            // make 2 blocks, and a 200-byte input makes 1 block with the trailing 72 bytes ignored.
            long size = cipher / 8;
            long n = array.Length / size;
            Byte[] password = new byte[0];

                // Prepare CSP
                CspParameters CP = new CspParameters();
                // The key comes from the machine-level container named by v. The cipher size
                // matters only if that container has to be created.
                CP.Flags = CspProviderFlags.UseMachineKeyStore;
            CP.KeyContainerName = v;

            using RSACryptoServiceProvider RSA = new RSACryptoServiceProvider(cipher, CP);
            
                for (int i = 0; i < n; i++)
                {
                    Byte[] b = Take(array, i * size, size);
                    Byte[] decrypted = null;
                    try
                    {
                        // Decrypt one block of cipher
                        decrypted = RSA.Decrypt(b, false);
                    }
                    catch (Exception)
                    {
                        // A failure on any block discards the bytes decrypted so far and passes
                        // the error on to the caller.
                        throw;

                    }
                password = Join(password, decrypted);

                }

        
                // Return as Unicode string
                return System.Text.Encoding.UTF8.GetString(password);
        }

        public static byte[] Join(byte[] arr, byte[] arrJoin)
        {
            // Each call copies everything again, so joining n blocks costs O(n²) bytes copied.
            byte[] arrRet = new byte[arr.Length + arrJoin.Length];
            Array.Copy(arr, arrRet, arr.Length);
            Array.Copy(arrJoin, 0, arrRet, arr.Length, arrJoin.Length);
            return arrRet;
        }

        public static byte[] Take(byte[] src, long part, long size)
        {
            byte[] arrRet = new byte[size];
            // Throws ArgumentException when part + size runs past the end of src.
            Array.Copy(src, part, arrRet, 0, size);
            return arrRet;
        }
    }
}
