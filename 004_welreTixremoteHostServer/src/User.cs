/*
 * Fetches Windows logon credentials from the backend over REST and decrypts secrets with RSA,
 * cutting ciphertext into key-sized blocks with Take and joining plaintext with Join. GetUser
 * picks an endpoint by session kind, sends a Bearer token and deserializes the JSON body into a
 * User; GetPassword later decrypts UserPassword with the machine-store key container
 * AgentDeviceKey, trying the default size first and 2048 bits after. GetCert sends a new public
 * key and decrypts the password, certificate password and certificate that come back using its
 * private half. Failures return null or an empty pair rather than throwing.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace welreTix.remoteHostServer
{
    public class User
    {
        public string UserNAme { get; set; }
        public string UserPassword { get; set; }
        public string UserDomain { get; set; }
        /// <summary>
        /// Returns (password, certificate) on success. A non-OK status, a null reply or any failed
        /// block decrypt yields default(KeyValuePair), whose Key and Value are both null.
        /// </summary>
        public static KeyValuePair<string, X509Certificate2> GetCert()
        {
            using (var rsa = RSA.Create())
            {
                // 2048 bits makes every ciphertext block below 256 bytes long, matching size.
                rsa.KeySize = 2048;
                RSAParameters publicKey = rsa.ExportParameters(false);
                // Reversed because BitConverter reads bytes in little-endian order on typical
                // hosts, while the literal is written big-endian.
                int publicKeyExponent = BitConverter.ToInt32(new byte[] { 0x00, 0x01, 0x00, 0x01 }.Reverse().ToArray(), 0);

                // -2 falls to GetUrl's default branch, the development address.
                var client = new RestClient(GetUrl(-2));
                var request = new RestRequest($"api/certificate/GetCertificateForActivationTest", Method.Post);
                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody(JsonConvert.SerializeObject(new TransformForAmtDataTest()
                {
                    CustomerId = Guid.Parse("A362B2FD-37AA-4D28-B8E2-502A1BF7DBD8"),
                    DeviceId = Guid.Parse("99E272FF-1636-44B1-A41F-840078ADCEFB"),
                    MandantId = Guid.Parse("00000000-0000-0000-0000-000000000001"),
                    Name = "Test",
                    RessellerId = Guid.Parse("A362B2FD-37AA-4D28-B8E2-502A1BF7DBD8"),
                    Key = new ActivationKey()
                    {
                        IsAdmin = true,
                        Exponent = publicKeyExponent,
                        Modulo = publicKey.Modulus
                    }
                }));
                // Only an OK status is processed; anything else drops to the empty pair at the
                // end.
                var responseA = client.Execute(request);
                if (responseA.StatusCode == HttpStatusCode.OK)
                {
                    string pwdDecrypt = null;
                    try
                    {
                        var returnKey = JsonConvert.DeserializeObject<GetAdminData>(responseA.Content);
                        if (returnKey != null)
                        {
                            long size = 256;
                            // Integer division: a 600-byte PWD gives count 2, so the trailing 88
                            // bytes are ignored. Each 256-byte block is decrypted on its own with
                            // PKCS#1 v1.5 padding and appended.
                            int count = (int)(returnKey.PWD.Length / size);
                            byte[] combineArray = new byte[0];
                            for (int i = 0; i < count; i++)
                            {
                                byte[] getArr = Take(returnKey.PWD, i * size, size);
                                byte[] data = null;
                                try
                                {
                                    data = rsa.Decrypt(getArr, RSAEncryptionPadding.Pkcs1);
                                }
                                catch (Exception exp)
                                {
                                    return new KeyValuePair<string, X509Certificate2>();
                                }
                                combineArray = Join(combineArray, data);
                            }
                            // Blocks are joined before UTF-8 decoding, so a multibyte character
                            // split across blocks still decodes.
                            pwdDecrypt = Encoding.UTF8.GetString(combineArray);
                            count = (int)(returnKey.AdminData.CertPassword.Length / size);
                            combineArray = new byte[0];
                            for (int i = 0; i < count; i++)
                            {
                                byte[] getArr = Take(returnKey.AdminData.CertPassword, i * size, size);
                                byte[] data = null;
                                try
                                {
                                    data = rsa.Decrypt(getArr, RSAEncryptionPadding.Pkcs1);
                                }
                                catch (Exception exp)
                                {
                                    return new KeyValuePair<string, X509Certificate2>();
                                }
                                combineArray = Join(combineArray, data);
                            }
                            string certPwd = Encoding.UTF8.GetString(combineArray);
                            count = (int)(returnKey.AdminData.Certificate.Length / size);
                            combineArray = new byte[0];
                            for (int i = 0; i < count; i++)
                            {
                                byte[] getArr = Take(returnKey.AdminData.Certificate, i * size, size);
                                byte[] data = null;
                                try
                                {
                                    data = rsa.Decrypt(getArr, RSAEncryptionPadding.Pkcs1);
                                }
                                catch (Exception exp)
                                {
                                    return new KeyValuePair<string, X509Certificate2>();

                                }
                                combineArray = Join(combineArray, data);
                            }
                            // The decrypted bytes are loaded as a password-protected certificate
                            // container, with certPwd as its password.
                            X509Certificate2 cert = new X509Certificate2(combineArray, certPwd);
                            return new KeyValuePair<string, X509Certificate2>(pwdDecrypt, cert);
                        }
                        else
                        {
                            return new KeyValuePair<string, X509Certificate2>();
                        }
                    }
                    catch (Exception exp)
                    {
                        return new KeyValuePair<string, X509Certificate2>();
                    }
                }
            }
            return new KeyValuePair<string, X509Certificate2>();

        }
        /// <summary>
        /// url is either an integer mapped through GetUrl, e.g. "1" picks case 1, or a base address
        /// used as is. coockie is sent as the Bearer token. Returns null for a missing device id,
        /// an exception from Execute, a non-OK status or JSON that won't deserialize.
        /// </summary>
        public static User GetUser(Guid taskId, SessionsEnum sessionEnum, string url, string coockie, Guid userId, Guid? devId = null)
        {
            var client = new RestClient(int.TryParse(url, out int urlNumber) ? GetUrl(urlNumber) : url);
            RestRequest request = null;
            if (sessionEnum == SessionsEnum.GateWayBackgroundForBasicDevice)
            {
                if (!devId.HasValue)
                    return null;
                // The device id goes in gId. The sessions value is a literal in each branch, so
                // e.g. sessionEnum NtAdmin still sends sessions=Background.
                request = new RestRequest($"api/remote/PasswordGateway?gId=" + devId.Value + "&taskId=" + taskId + "&userId=" + userId + "&sessions=GateWayBackgroundForBasicDevice", Method.Get);
                request.AddHeader("Authorization", "Bearer " + coockie);
            }
            else
            {
                request = new RestRequest($"api/Remote/Password?taskId=" + taskId + "&userId=" + userId + "&sessions=Background", Method.Get);
                request.AddHeader("Authorization", "Bearer " + coockie);
            }
            try
            {
                var response = client.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        // Newtonsoft matches property names case-insensitively; fields absent from
                        // the JSON stay null. UserPassword is the Base64 ciphertext that
                        // GetPassword decrypts later.
                        return JsonConvert.DeserializeObject<User>(response.Content);
                    }
                    catch (Exception exp)
                    {
                        return null;
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;
        }
        /// <summary>
        /// Tries the container at the default 1024 bits, then at 2048 when that throws or returns
        /// null. Bad Base64, or a throw from the retry on the exception path, reaches the outer
        /// catch and yields null.
        /// </summary>
        internal static string GetPassword(string pwd)
        {
            try
            {
                byte[] enc2 = Convert.FromBase64String(pwd);
                string decrypt = null;
                try
                {
                    decrypt = DecryptKeyPart(enc2, "AgentDeviceKey");
                }
                catch (Exception exp)
                {
                    return DecryptKeyPart(enc2, "AgentDeviceKey", 2048);
                }
                if (decrypt == null)
                {
                    try
                    {
                        return DecryptKeyPart(enc2, "AgentDeviceKey", 2048);
                    }
                    catch (Exception exp)
                    {

                    }
                }
                return decrypt;
            }
            catch
            {
                return null;

            }
        }

        /// <summary>
        /// Block size is the key size in bytes, 128 for the default 1024-bit key and 256 for
        /// 2048. A failed decrypt returns null.
        /// </summary>
        static string DecryptKeyPart(byte[] array, string v, int cipher = 1024)
        {
            // Machine store: the container belongs to the machine, not to the current user's
            // profile.
            CspParameters cspParams = new CspParameters();
            cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
            cspParams.KeyContainerName = v;
            byte[] combineArray = new byte[0];
            // Opens the named container, or creates a new key of cipher bits there when none
            // exists; such a new key can't decrypt the data, so the result is then null.
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cipher, cspParams))
            {
                // A stored key keeps its own size whatever size is asked for here.
                long size = rsa.KeySize / 8;
                // e.g. a 2048-bit key gives size 256, and a 512-byte input gives two blocks; bytes
                // past the last whole block are dropped.
                int count = (int)(array.Length / size);
                for (int i = 0; i < count; i++)
                {
                    byte[] getArr = Take(array, i * size, size);
                    byte[] data = null;
                    try
                    {
                        // false selects PKCS#1 v1.5 padding; one failing block makes the whole
                        // value null.
                        data = rsa.Decrypt(getArr, false);
                    }
                    catch (Exception exp)
                    {
                        return null;
                    }
                    combineArray = Join(combineArray, data);
                }
                return Encoding.UTF8.GetString(combineArray);
            }
        }

        /// <summary>
        /// Maps 0, 1 and 2 to backend base addresses; every other number, including negatives such
        /// as GetCert's -2, gives the local development address.
        /// </summary>
        static string GetUrl(int url)
        {
            string urlM = null;
            switch (url)
            {
                case 0:
                    urlM = "https://agentservices-test.example/";
                    break;
                case 1:
                    urlM = "https://remote-de.example/";
                    break;
                case 2:
                    urlM = "https://remote-com.example/";
                    break;
                default:
                    urlM = "http://localhost:23462/";//Develop
                    break;
            }
            return urlM;
        }
        /// <summary>
        /// Returns a new array with arr first, e.g. 3 and 2 bytes give 5; neither input changes.
        /// </summary>
        public static byte[] Join(byte[] arr, byte[] arrJoin)
        {
            byte[] arrReturn = new byte[arr.Length + arrJoin.Length];
            Array.Copy(arr, arrReturn, arr.Length);
            Array.Copy(arrJoin, 0, arrReturn, arr.Length, arrJoin.Length);
            return arrReturn;
        }
        /// <summary>
        /// Copies size bytes starting at offset part; Array.Copy throws when src is shorter than
        /// part + size, which the callers avoid by counting only whole blocks.
        /// </summary>
        public static byte[] Take(byte[] src, long part, long size)
        {
            byte[] arr = new byte[size];
            Array.Copy(src, part, arr, 0, size);
            return arr;
        }
    }
}
