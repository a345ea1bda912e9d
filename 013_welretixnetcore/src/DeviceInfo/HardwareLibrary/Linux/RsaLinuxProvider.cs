/*
 * Keeps an RSA key pair in PEM files under /etc/ssl or /etc/security, hands out its public key as
 * PEM text and decrypts data with its private key. A prefix set once in the constructor goes in
 * front of every key file name. LoadKeyString and GetPrivateKey both probe /etc/ssl/private before
 * /etc/security, and each probe through IsExist resets the shared _canAccess flag that
 * LoadKeyString reads to decide whether to generate keys. EncryptData cuts plaintext into 100-byte
 * chunks and Decrypt reads 256-byte blocks, the ciphertext size of the 2048-bit keys made here.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

using Microsoft.Extensions.Logging;

using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
    class RSALinuxProvider
    {
        /// <summary>
        /// Set by every IsExist call: true when the directory could be listed and the file was
        /// absent, empty or readable, false when listing or reading threw.
        /// </summary>
        private bool _canAccess;
        private string _name;
        /// <summary>
        /// A null or empty name gives an empty prefix; any other name gets an underscore, so "a"
        /// yields files like a_private_key.pem.
        /// </summary>
        internal RSALinuxProvider(string name = null)
        {
            if (!string.IsNullOrEmpty(name))
            {
                _name = name + "_";
            }
            else
            {
                _name = "";
            }
        }
        /// <summary>
        /// Returns the public key as PEM text, or null once loading and generation have failed;
        /// prefers an existing /etc/ssl key, then generates there if that directory was listable,
        /// then falls back to /etc/security.
        /// </summary>
        public string LoadKeyString()
        {
            try
            {
                AsymmetricCipherKeyPair keyPair = null;
                if (IsExist("/etc/ssl/private/", _name + "private_key.pem"))
                {
                    GlobalData.logger.LogInformation("LoadKeyString IsExist: /etc/ssl/private/, " + _name + "private_key.pem");

                    // The public half comes from /etc/ssl/certs; if that file is missing or
                    // unparsable, the private-key file is parsed instead, which yields the pair as
                    // well.
                    keyPair = LoadPublicKey("/etc/ssl/certs/" + _name + "public_key.pem");
                    if (keyPair == null)
                        keyPair = LoadPublicKey("/etc/ssl/private/" + _name + "private_key.pem");
                }
                else if (_canAccess)
                {
                    GlobalData.logger.LogInformation("LoadKeyString _canAccess: /etc/ssl/private/, " + _name + "private_key.pem");

                    // Reached when the private file is absent or empty but the listing worked; the
                    // new pair goes to /etc/ssl/private and /etc/ssl/certs.
                    keyPair = GenerateKeyPairFiles(true);
                }

                // This check runs only when the /etc/ssl branch yielded no key, so the same
                // location is used as in GetPrivateKey.
                if (keyPair == null && IsExist("/etc/security/", _name + "private_key.pem"))
                {
                    GlobalData.logger.LogInformation("LoadKeyString IsExist: /etc/security/, " + _name + "private_key.pem");

                    keyPair = LoadPublicKey("/etc/security/" + _name + "private_key.pem");
                    if (keyPair == null)
                    {
                        // _canAccess now reflects the /etc/security probe just made, not the
                        // earlier /etc/ssl one.
                        if (_canAccess)
                            keyPair = GenerateKeyPairFiles(false);
                        else
                            throw new Exception("cant access");
                    }
                }
                else if (keyPair == null)
                {
                    // Runs when /etc/security held no non-empty key file, without checking
                    // _canAccess, so generation is tried even if that directory could not be
                    // listed.
                    keyPair = GenerateKeyPairFiles(false);
                }

                // If no key could be loaded or generated, keyPair is null here and the resulting
                // exception is caught below, returning null.
                return ConvertKey(keyPair.Public);
            }
            catch (Exception e)
            {
                GlobalData.logger.LogError(e, "LoadKeyString");
                return null;
            }
        }

        /// <summary>
        /// Compares full paths from the listing, so path must end with a slash for path + file to
        /// match; true only for a readable, non-empty file.
        /// </summary>
        private bool IsExist(string path, string file)
        {
            GlobalData.logger.LogInformation("LoadKeyString Check IsExsist " + path + ", " + file);
            try
            {
                if (Directory.GetFiles(path).Contains(path + file))
                {
                    try
                    {
                        // A zero-length file is reported as absent, so callers treat it as
                        // missing.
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
                _canAccess = true;
                return false;
            }
            catch (Exception e)
            {
                GlobalData.logger.LogError(e, "LoadKeyString Failed");
                _canAccess = false;
                return false;
            }
        }

        /// <summary>
        /// PEM-encodes a key into a string; returns null if writing fails.
        /// </summary>
        private string ConvertKey(AsymmetricKeyParameter parameter)
        {
            try
            {
                using (TextWriter textWriter = new StringWriter())
                {
                    var pemWriter = new PemWriter(textWriter);
                    pemWriter.WriteObject(parameter);
                    pemWriter.Writer.Flush();
                    return textWriter.ToString();
                }
            }
            catch (Exception e)
            {
                GlobalData.logger.LogError(e, "ConvertKey");
                return null;
            }
        }

        /// <summary>
        /// Creates a new 2048-bit pair; isPrimary true stores it under /etc/ssl/private and
        /// /etc/ssl/certs, false stores both files in /etc/security, creating it if absent. Returns
        /// null only when that directory cannot be created; write failures throw.
        /// </summary>
        private AsymmetricCipherKeyPair GenerateKeyPairFiles(bool isPrimary)
        {
            KeyGenerationParameters param = new KeyGenerationParameters(new SecureRandom(), 2048);
            var generaor = new RsaKeyPairGenerator();
            generaor.Init(param);

            var keyPair = generaor.GenerateKeyPair();
            if (isPrimary)
            {
                SaveKey("/etc/ssl/private/", "/etc/ssl/certs/", keyPair);
            }
            else
            {
                if (!Directory.Exists("/etc/security/"))
                {
                    try
                    {
                        if (!Directory.CreateDirectory("/etc/security/").Exists)
                            return null;
                    }
                    catch (Exception e)
                    {
                        GlobalData.logger.LogError(e, nameof(GenerateKeyPairFiles));
                        return null;
                    }
                }

                SaveKey("/etc/security/", "/etc/security/", keyPair);
            }

            return keyPair;
        }

        /// <summary>
        /// Writes the private file before the public one and rethrows the first failure, so a
        /// failed private write stops before any public file is written.
        /// </summary>
        private void SaveKey(string privatePath, string publicPath, AsymmetricCipherKeyPair keyPair)
        {
            try
            {
                WriteKey(privatePath, keyPair.Private, true);
            }
            catch (Exception e)
            {
                GlobalData.logger.LogError("private key ex" + e.Message);
                throw e;
            }
            try
            {
                WriteKey(publicPath, keyPair.Public, false);
            }
            catch (Exception e1)
            {
                GlobalData.logger.LogError("public key ex" + e1.Message);
                throw e1;
            }
        }

        private void WriteKey(string path, AsymmetricKeyParameter key, bool isPrivate)
        {
            // Slashes are stripped from the prefix, so a name like "a/b" gives the file
            // ab_private_key.pem.
            var name = _name.Replace("/", "") + (isPrivate ? "private_key.pem" : "public_key.pem");

            DirectoryInfo tempDir = null;

            try
            {
                // The temp subdirectory holds the PEM until install copies it; the finally block
                // deletes it with its contents even when a step throws.
                tempDir = Directory.CreateTempSubdirectory();
                var temppath = Path.Combine(tempDir.FullName, name);

                GlobalData.logger.LogInformation("WriteKey temppath: " + temppath);

                // CreateNew fails if the file already exists, and mode 0600 lets only the owner
                // read the key while it sits in the temp location.
                var options = new FileStreamOptions
                {
                    Mode = FileMode.CreateNew,
                    Access = FileAccess.Write,
                    Share = FileShare.None,
                    UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite
                };

                using (TextWriter textWriter = new StreamWriter(new FileStream(temppath, options)))
                {
                    var pemWriter = new PemWriter(textWriter);
                    pemWriter.WriteObject(key);
                    pemWriter.Writer.Flush();
                }

                // install copies the temp file to the target directory plus file name with mode
                // 640.
                SetPrivileges(path + name, temppath);

                File.Delete(temppath);
            }
            catch (Exception e)
            {
                GlobalData.logger.LogError(e, $"WriteKey isPrivate: {isPrivate}");
                Console.WriteLine($"WriteKey isPrivate: {isPrivate} ex:" + e.Message);
                throw e;
            }
            finally
            {
                if (tempDir != null)
                {
                    try
                    {
                        Directory.Delete(tempDir.FullName, true);
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogError(ex, nameof(WriteKey));
                    }
                }
            }
        }

        /// <summary>
        /// The exit code of install is not read; a target file that exists afterwards counts as
        /// success.
        /// </summary>
        private void SetPrivileges(string path, string temppath)
        {
            using(var process = new Process())
            {
                process.StartInfo = new ProcessStartInfo()
                {
                    FileName = "/usr/bin/install",
                    Arguments = "-m 640 " + temppath + " " + path,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };

                process.Start();
                process.WaitForExit();
                if (!File.Exists(path))
                    throw new Exception("file not found " + path);
            }
        }

        /// <summary>
        /// Parses the first PEM object: a key pair is returned as is, a lone RSA public key is
        /// wrapped in a pair whose private half reuses its modulus and exponent, and anything else
        /// or a read error gives null.
        /// </summary>
        public AsymmetricCipherKeyPair LoadPublicKey(string filePath)
        {
            try
            {
                using (TextReader textReader = new StreamReader(filePath))
                {
                    var keyPair = new PemReader(textReader).ReadObject();
                    var pem = keyPair as AsymmetricCipherKeyPair;

                    if (pem != null)
                        return pem;

                    var publicKey = keyPair as RsaKeyParameters;

                    if (publicKey != null)
                        return new AsymmetricCipherKeyPair(publicKey, new RsaKeyParameters(true, publicKey.Modulus, publicKey.Exponent));
                    return null;
                }
            }
            catch (Exception e)
            {
                GlobalData.logger.LogError(e, nameof(LoadPublicKey) + "Linux");
                return null;
            }
        }

        /// <summary>
        /// Uses PKCS#1 v1.5 padding and UTF-8 decoding; a missing key or any failure yields an
        /// empty string, including a null from Decrypt that makes GetString throw.
        /// </summary>
        public string DecryptData(byte[] encryptedData)
        {
            var keyPair = GetPrivateKey();

            if (keyPair != null)
            {
                try
                {
                    var engine = new Pkcs1Encoding(new RsaEngine());
                    engine.Init(false, keyPair.Private);
                    var decr = Decrypt(engine, encryptedData);
                    return Encoding.UTF8.GetString(decr);
                }
                catch (Exception e)
                {
                    GlobalData.logger.LogError("DecryptDataLinux: " + e?.ToString());
                }
            }
            else
                GlobalData.logger.LogError("DecryptDataLinux keyPair == NULL");

            return string.Empty;
        }

        /// <summary>
        /// Checks /etc/ssl/private before /etc/security, the same order as LoadKeyString, and
        /// updates _canAccess through IsExist.
        /// </summary>
        private AsymmetricCipherKeyPair GetPrivateKey()
        {
            if (IsExist("/etc/ssl/private/", _name + "private_key.pem"))
                return LoadPublicKey("/etc/ssl/private/" + _name + "private_key.pem");
            else if (IsExist("/etc/security/", _name + "private_key.pem"))
                return LoadPublicKey("/etc/security/" + _name + "private_key.pem");

            return null;
        }

        /// <summary>
        /// Splits data into 256-byte blocks, decrypts each and concatenates the results; 768 bytes
        /// give three blocks. Bytes beyond the last full block are not processed, and a failing
        /// block returns null.
        /// </summary>
        public byte[] Decrypt(Pkcs1Encoding rsa, byte[] data)
        {
            long blocksize = 256;
            long blocks = (int)(data.Length / blocksize);
            var decrData = new byte[0];
            for (var i = 0; i < blocks; i++)
            {
                var decrBlock = Take(data, (i * blocksize), blocksize);
                byte[] toDecrypt = null;
                try
                {
                    toDecrypt = rsa.ProcessBlock(decrBlock, 0, decrBlock.Length);
                }
                catch (Exception e)
                {
                    Console.WriteLine("decr log ex:" + e.Message);
                    return null;
                }
                decrData = Join(decrData, toDecrypt);
            }

            return decrData;
        }

        /// <summary>
        /// Encrypts 100-byte chunks, below the 245-byte PKCS#1 v1.5 limit for a 2048-bit key, then
        /// any shorter rest; 250 bytes become 100, 100 and 50, each giving 256 bytes, 768 in all,
        /// which Decrypt reads as three blocks. Returns null on any failed chunk.
        /// </summary>
        public byte[] EncryptData(Pkcs1Encoding rsa, byte[] stringBytes)
        {
            var encryptedBytes = new byte[0];
            for (var i = 0; i < stringBytes.Length / 100; i++)
            {
                try
                {

                    var blockEncrypt = Take(stringBytes, i * 100, 100);
                    var encr = new byte[0];
                    try
                    {
                        encr = rsa.ProcessBlock(blockEncrypt, 0, blockEncrypt.Length);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("encr log ex:" + e.Message);
                        return null;
                    }
                    encryptedBytes = Join(encryptedBytes, encr);
                }
                catch (Exception e)
                {
                    Console.WriteLine("encr full log ex:" + e.Message);
                    return null;
                }
            }

            if (stringBytes.Length % 100 > 0)
            {
                var rest = new byte[stringBytes.Length - stringBytes.Length / 100 * 100];
                Array.Copy(stringBytes, stringBytes.Length / 100 * 100, rest, 0, rest.Length);
                var lastblockEncr = new Byte[0];
                try
                {
                    lastblockEncr = rsa.ProcessBlock(rest, 0, rest.Length);
                }
                catch (Exception e)
                {
                    Console.WriteLine("encr last log ex:" + e.Message);
                    return null;
                }
                encryptedBytes = Join(encryptedBytes, lastblockEncr);
            }

            return encryptedBytes;
        }

        /// <summary>
        /// Copies size bytes from offset part into a new array; Array.Copy throws if that range
        /// runs past the end of src.
        /// </summary>
        private byte[] Take(byte[] src, long part, long size)
        {
            var res = new byte[size];
            Array.Copy(src, part, res, 0, size);
            return res;
        }

        /// <summary>
        /// Returns a new array holding arr followed by arrJoin.
        /// </summary>
        private byte[] Join(byte[] arr, byte[] arrJoin)
        {
            var res = new byte[arr.Length + arrJoin.Length];
            Array.Copy(arr, res, arr.Length);
            Array.Copy(arrJoin, 0, res, arr.Length, arrJoin.Length);
            return res;

        }
    }
}
