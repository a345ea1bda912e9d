/*
 * Keeps a 2048-bit RSA key pair in PEM files, either under /etc/ssl (private key in
 * /etc/ssl/private, public key in /etc/ssl/certs) or, as a fallback, under /etc/security. It hands
 * out the public key as PEM text and decrypts PKCS#1-padded data with the private key. File names
 * carry an optional prefix taken from the constructor. IsExist probes a directory and records in
 * _canAccess whether that probe could read it, and LoadKeyString picks its branches from that
 * flag, so the order of probes matters. New keys go to a temp file first and are then copied into
 * place by running sudo install. Encryption and decryption work on fixed-size chunks and join the
 * per-chunk results.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace welreTix.RemoteHelper.Marshalled.LinuxMarshalled
{
    internal class RSALinuxProvider
    {
        /// <summary>
        /// Rewritten by every IsExist call: false when listing the directory or reading the found
        /// file threw, true otherwise.
        /// </summary>
        private bool _canAccess = false;
        private string _name;
        internal RSALinuxProvider(string name = null)
        {
            if (!string.IsNullOrEmpty(name))
            {
                // Example: name "kvm" gives "/kvm_", so the private key path becomes
                // "/etc/ssl/private/kvm_private_key.pem".
                _name = $"/{name}_";
            }
            else
            {
                // With no name the prefix is just "/", giving "/etc/ssl/private/private_key.pem".
                _name = "/";
            }
        }
        public string DecryptData(byte[] encryptedData)
        {
            // Both a missing key and a failed decryption end in an empty string, so the caller
            // cannot tell them apart.
            AsymmetricCipherKeyPair privateKey = GetPrivateKey();
            if (privateKey == null)
            {
                return string.Empty;
            }
            try
            {
                Pkcs1Encoding rsa = new Pkcs1Encoding(new RsaEngine());
                // false puts the PKCS#1 wrapper into decryption mode.
                rsa.Init(false, privateKey.Private);
                // Decrypt returns null when a block fails, and GetString(null) then throws, which
                // the catch below turns into an empty string.
                var decrData = Decrypt(rsa, encryptedData);
                return Encoding.UTF8.GetString(decrData);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        private AsymmetricCipherKeyPair GetPrivateKey()
        {
            // The /etc/ssl location wins; /etc/security is tried only when the primary file is
            // missing or empty.
            if (IsExist("/etc/ssl/private", $"{_name}private_key.pem"))
            {
                return LoadPublicKey($"/etc/ssl/private{_name}private_key.pem");
            }
            if (IsExist("/etc/security", $"{_name}private_key.pem"))
            {
                return LoadPublicKey($"/etc/security{_name}private_key.pem");
            }
            return null;
        }
        public string LoadKeyString()
        {
            AsymmetricCipherKeyPair keys = null;
            // Whether the private file exists decides the branch. The public file in
            // /etc/ssl/certs is read first, and the private file is used only if that fails, since
            // a parsed private key also yields its public half.
            if (IsExist("/etc/ssl/private", $"{_name}private_key.pem"))
            {
                keys = LoadPublicKey($"/etc/ssl/certs{_name}public_key.pem");
                if (keys == null)
                {
                    keys = LoadPublicKey($"/etc/ssl/private{_name}private_key.pem");
                }
            }
            else if (_canAccess)
            {
                // Reached when the primary private file is missing or empty. _canAccess comes from
                // the probe just made, so keys are generated into /etc/ssl only when that
                // directory could be listed.
                keys = GenerateKeyPairFiles(true);
            }
            // This runs only when the primary branch yielded no key, so the same location is
            // used as in GetPrivateKey.
            if (keys == null && IsExist("/etc/security", $"{_name}private_key.pem"))
            {
                keys = LoadPublicKey($"/etc/security{_name}private_key.pem");
                if (keys == null)
                {
                    if (_canAccess)
                    {
                        // IsExist sets _canAccess to true whenever it returns true, so a file here
                        // that exists but cannot be parsed leads to a new pair being generated and
                        // installed over it.
                        keys = GenerateKeyPairFiles(false);
                    }
                    else
                    {
                        throw new Exception("cant access");
                    }
                }
            }
            else if (keys == null)
            {
                // Reached when no key was obtained and /etc/security has no usable file; this
                // generation does not consult _canAccess.
                keys = GenerateKeyPairFiles(false);
            }
            // If neither file exists and no key could be generated, keys stays null and this
            // line throws.
            return ConvertKey(keys.Public);
        }
        private bool IsExist(string path, string file)
        {
            try
            {
                // GetFiles returns paths prefixed with the directory, so the match relies on file
                // starting with "/", e.g. "/etc/ssl/private" + "/kvm_private_key.pem".
                if (Directory.GetFiles(path).Contains(path + file))
                {
                    try
                    {
                        // Reading the whole file checks both that the process may read it and that
                        // it is non-empty; an empty file counts as absent.
                        if (File.ReadAllBytes(path + file).Length != 0)
                        {
                            _canAccess = true;
                            return true;
                        }
                        _canAccess = true;
                        return false;
                    }
                    catch
                    {
                        _canAccess = false;
                        return false;
                    }

                }
                // The directory could be listed but the file is not in it.
                _canAccess = true;
                return false;
            }
            catch (Exception)
            {
                _canAccess = false;
                return false;
            }
        }
        private string ConvertKey(AsymmetricKeyParameter parameter)
        {
            using (TextWriter textWriter = new StringWriter())
            {
                PemWriter pemWriter = new PemWriter(textWriter);
                pemWriter.WriteObject(parameter);
                pemWriter.Writer.Flush();
                return textWriter.ToString().ToString();
            }
        }
        private AsymmetricCipherKeyPair GenerateKeyPairFiles(bool isPrimary)
        {
            // A 2048-bit modulus gives 256-byte ciphertext blocks, the chunk size Decrypt expects.
            KeyGenerationParameters keyGenerationParameters = new KeyGenerationParameters(new SecureRandom(), 2048);
            RsaKeyPairGenerator keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(keyGenerationParameters);
            AsymmetricCipherKeyPair keyPair = keyPairGenerator.GenerateKeyPair();
            if (isPrimary)
            {
                // Trailing slashes are needed because WriteKey appends a bare file name with its
                // slashes removed.
                SaveKey("/etc/ssl/private/", "/etc/ssl/certs/", keyPair);
            }
            else
            {
                // Only the fallback directory is created here; if creation fails, null is returned
                // before any file is written.
                if (!Directory.Exists("/etc/security/"))
                {

                    try
                    {
                        if (!Directory.CreateDirectory("/etc/security/").Exists)
                        {
                            return null;
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }

                }
                SaveKey("/etc/security/", "/etc/security/", keyPair);
            }

            return keyPair;
        }
        private void SaveKey(string privatePath, string publicPath, AsymmetricCipherKeyPair keyPair)
        {
            try
            {
                // The private key is written first, so a failure there leaves the public file
                // unwritten.
                WriteKey(privatePath, keyPair.Private, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                WriteKey(publicPath, keyPair.Public, false);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        private void WriteKey(string path, AsymmetricKeyParameter key, bool isPrivate)
        {
            // The slashes in the prefix are stripped to form the target file name, for example
            // "name_private_key.pem".
            var keyFile = _name.Replace("/", "") + (isPrivate ? "private_key.pem" : "public_key.pem");
            // GetTempFileName creates an empty file; the finally block deletes it whether or not
            // the install succeeded.
            string temppath = Path.GetTempFileName();
            try
            {
                using (TextWriter textWriter = new StreamWriter(temppath))
                {
                    PemWriter pemWriter = new PemWriter(textWriter);
                    pemWriter.WriteObject(key);
                    pemWriter.Writer.Flush();
                }
                // The PEM text is written with the process's own rights, and the privileged
                // install then places it at the target path.
                SetPrivileges(path + keyFile,temppath);
            }
            catch (Exception ex)
            {
                // Write errors are logged and passed on, so GenerateKeyPairFiles does not return
                // a pair that was not saved.
                Console.WriteLine($"SavePublicKey ex:{ex.Message}");
                throw;
            }
            finally
            {
                File.Delete(temppath);
            }
        }
        private void SetPrivileges(string path,string temppath)
        {
            using (var proc = new System.Diagnostics.Process())
            {
                // ArgumentList passes each argument separately, so paths are not split by a shell;
                // mode 640 gives the owner read-write and the group read access.
                proc.StartInfo = new System.Diagnostics.ProcessStartInfo
                {                   
                    FileName = "sudo",
                    ArgumentList = { "/usr/bin/install", "-m", "640", temppath, path },
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };
                proc.Start();
                proc.WaitForExit();
                // The exit code is not checked; success is judged only by the target file existing
                // afterwards.
                if (!File.Exists(path))
                {
                    throw new Exception("file not found " + path);
                }
            }
        }
     
        /// <summary>
        /// Reads only the first PEM object. A private-key PEM parses to a full pair, while a
        /// public-key PEM parses to a single RsaKeyParameters.
        /// </summary>
        public AsymmetricCipherKeyPair LoadPublicKey(string filePath)
        {
            try
            {
                using (TextReader textReader = new StreamReader(filePath))
                {
                    PemReader pemReader = new PemReader(textReader);
                    object pemObject = pemReader.ReadObject();
                    if (pemObject is AsymmetricCipherKeyPair keyPair)
                    {
                        return keyPair;
                    }
                    if (pemObject is RsaKeyParameters privateKey)
                    {
                        // For a public key, the parsed key becomes Public and a copy with the same
                        // modulus and exponent, flagged private, fills Private, so callers that
                        // read .Public get the file's key.
                        return new AsymmetricCipherKeyPair(privateKey, new RsaKeyParameters(true, privateKey.Modulus, privateKey.Exponent));
                    }
                    return null;
                }
            }
            catch (Exception)
            {
                // Any read or parse error, including a missing file, yields null, which callers
                // treat as no key.
                return null;
            }
        }
        public byte[] Decrypt(Pkcs1Encoding rsa, byte[] data)
        {
            var msgMaxSize = 256;
            // Integer division: bytes past the last full 256-byte block are ignored, e.g. 600
            // bytes give 2 blocks and the last 88 bytes are dropped.
            int countPart = data.Length / msgMaxSize;
            byte[] outData = new byte[0];
            for (int i = 0; i < countPart; i++)
            {
                var chuckData = Take(data, (i * msgMaxSize), msgMaxSize);
                byte[] encryptedBytes = null;
                try
                {
                    // With PKCS#1 v1.5 padding, each 256-byte block decrypts to at most 245 bytes.
                    encryptedBytes = rsa.ProcessBlock(chuckData, 0, chuckData.Length);
                }
                catch(Exception ex)
                {
                    Console.WriteLine("decr log ex:" + ex.Message);
                    // One bad block discards everything decrypted so far.
                    return null;
                }
                outData = Join(outData, encryptedBytes);
            }
            return outData;
        }
        public byte[] EncryptData(Pkcs1Encoding rsa, byte[] stringBytes)
        {

                byte[] allEncryData = new byte[0];
                // Plaintext is cut into 100-byte pieces, below the 245-byte PKCS#1 limit of a
                // 2048-bit key. Each piece then becomes one 256-byte block that Decrypt can split
                // back exactly; e.g. 250 bytes give pieces of 100, 100 and 50 and a 768-byte
                // result.
                for (int i = 0; i < stringBytes.Length / 100; i++)
                {
                    try
                    {
                        var currPartMessage = Take(stringBytes, i * 100, 100);
                        byte[] currencEncrData = new byte[0];
                        try
                        {
                            currencEncrData = rsa.ProcessBlock(currPartMessage, 0, currPartMessage.Length);
                        }
                        catch(Exception ex)
                        {
                        Console.WriteLine("encr log ex:" + ex.Message);
                        return null;
                    }
                        allEncryData = Join(allEncryData, currencEncrData);
                
            }
            catch (Exception ex)
            {
                        Console.WriteLine("encr full log ex:" + ex.Message);
                return null;
            }
        }
            if (stringBytes.Length % 100 > 0)
            {
                // The remainder is Length % 100 bytes, copied from the last multiple of 100.
                var end = new byte[stringBytes.Length - stringBytes.Length / 100 * 100];
                Array.Copy(stringBytes, stringBytes.Length / 100 * 100, end, 0, end.Length);
                byte[] currencEncrData = new byte[0];
                try
                {
                    currencEncrData = rsa.ProcessBlock(end, 0, end.Length);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("encr last log ex:" + ex.Message);
                    return null;
                }
                allEncryData = Join(allEncryData, currencEncrData);
            }
                return allEncryData;
        }
        /// <summary>
        /// part is a byte offset, not a chunk index; src must hold at least part + size bytes.
        /// </summary>
        private byte[] Take(byte[] src, long part, long size)
        {
            byte[] pers = new byte[size];
            Array.Copy(src, part, pers, 0, size);
            return pers;
        }
        /// <summary>
        /// Returns a new array holding arr followed by arrJoin; both inputs are left unchanged.
        /// </summary>
        private byte[] Join(byte[] arr, byte[] arrJoin)
        {
            var outs = new byte[arr.Length + arrJoin.Length];
            Array.Copy(arr, outs, arr.Length);
            Array.Copy(arrJoin, 0, outs, arr.Length, arrJoin.Length);
            return outs;
        }
    }
}
