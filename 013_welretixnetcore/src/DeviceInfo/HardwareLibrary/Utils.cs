/*
 * Static helpers for a device agent, with no state of their own besides GlobalData, which supplies
 * the logger, OS type, service folder, device id, adapter list and monitoring settings. The
 * helpers cover event-to-JSON conversion, AES encryption and SHA-512 hashing with values embedded
 * in code, screen-frame resizing and change detection, capture of a process's standard output,
 * gateway data stored in a file, and merging adapter and user-login lists into shared state. They
 * also do RSA encryption and decryption in blocks with keys held in named machine-store
 * containers, grant or revoke directory access for the first foreground session user, probe KVM
 * endpoints, and find or replace certificates in LocalMachine stores. Encrypt pairs with
 * DecryptKey through the same container name, because DecryptKey derives its block size from that
 * key.
 */
using welreTix.netcore.Com;
using welreTix.netcore.Controller.KVM;
using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.Data.RemoteObjects.BackGroundModels;
using welreTix.netcore.DeviceInfo;
using welreTix.netcore.Enum;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using File = System.IO.File;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary
{
    public static class Utils
    {
        
        /// <summary>
        /// Uses Json.NET default settings, so null properties are written out and type names are
        /// not included.
        /// </summary>
        public static string ConvertToJson(Data.RemoteObjects.TcpEventClass eventClass)
        {
            return JsonConvert.SerializeObject(eventClass);
        }
        
        /// <summary>
        /// Encrypts a string
        /// </summary>
        public static string EncryptString(string plainText)
        {
            // Key and IV are the same on every call, so equal plaintexts always give equal
            // ciphertexts; DecryptString reads the same pair, which is what lets the two
            // round-trip.
            var Key = Convert.FromBase64String("<aes-key-base64>");
            var IV = Convert.FromBase64String("<aes-iv-base64>");
            using (var aesAlg = new AesManaged())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;
                var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        // The writer must be disposed before ToArray is read: disposing it flushes
                        // and disposes the CryptoStream, which writes the final padded block into
                        // msEncrypt.
                        using (var swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }

                        return Convert.ToBase64String(msEncrypt.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Gets the hash
        /// </summary>
        /// <param name="compare"></param>
        /// <returns></returns>
        public static string GetHash(string compare)
        {
            var sha512 = new SHA512Managed();
            // The fixed prefix is put in front of the input before hashing, and Encoding.Default
            // is UTF-8 on .NET Core. The 64-byte digest turns into hex such as "AB-CD-…", and with
            // the dashes stripped this gives a 128-character uppercase string.
            return BitConverter.ToString(sha512.ComputeHash(Encoding.Default.GetBytes("<hash-salt>" + compare))).Replace("-", "");
        }

        /// <summary>
        /// Decrypts a string
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string DecryptString(string text)
        {
            // Stays null unless every step succeeds, so callers get null rather than an exception
            // for bad Base64, a wrong key or bad padding.
            string plaintext = null;

            try
            {
                var cipherText = Convert.FromBase64String(text);
                var Key = Convert.FromBase64String("<aes-key-base64>");
                var IV = Convert.FromBase64String("<aes-iv-base64>");
                using (var aesAlg = new AesManaged())
                {
                    aesAlg.Key = Key;
                    aesAlg.IV = IV;
                    var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                    using (var msDecrypt = new MemoryStream(cipherText))
                    {
                        using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (var srDecrypt = new StreamReader(csDecrypt))
                            {
                                plaintext = srDecrypt.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            return plaintext;
        }

        /// <summary>
        /// Only a scale factor other than exactly 1 makes a new image; otherwise the same instance
        /// comes back. For example, 0.5 on a 1920x1080 frame returns a new 960x540 bitmap, and the
        /// caller owns that bitmap while the input stays undisposed.
        /// </summary>
        public static Image EncodeBitmap(Image bitmap, long quality, double newSize)
        {
            if (newSize != 1)
            {
                bitmap = Resize(bitmap, newSize);
            }
 
            return bitmap;
        }

        /// <summary>
        /// Returns true when the frame should count as changed. This covers a null previous frame,
        /// different dimensions, a pixel format under 8 bits, a lock failure, and any byte
        /// difference found by the scan.
        /// </summary>
        public static unsafe bool IsDifferenceArea(Bitmap currentFrame, Bitmap previousFrame)
        {
            if (previousFrame == null || currentFrame.Height != previousFrame.Height || currentFrame.Width != previousFrame.Width)
            {
                return true;
            }
            else
            {
                int width = currentFrame.Width;
                int height = currentFrame.Height;
                BitmapData bitmap1Data = null;
                BitmapData bitmap2Data = null;
                // Bits per pixel divided by 8, so 32bpp ARGB gives 4 and 24bpp RGB gives 3;
                // indexed formats such as 1bpp give 0 and go straight to the true branch.
                int pixelSizeInBytes = Image.GetPixelFormatSize(currentFrame.PixelFormat) / 8;
                if (pixelSizeInBytes > 0)
                {
                    try
                    {
                        bitmap1Data = previousFrame.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, currentFrame.PixelFormat);
                        bitmap2Data = currentFrame.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, previousFrame.PixelFormat);

                        // Width times height times bytes per pixel, for example 1920*1080*4 =
                        // 8,294,400 bytes.
                        int frameSizeInBytes = bitmap1Data.Height * bitmap1Data.Width * pixelSizeInBytes;
                        if (bitmap1Data != null && bitmap2Data != null)
                        {
                            byte* scan0Bitmap1Data = (byte*)bitmap1Data.Scan0.ToPointer();
                            byte* scan0Bitmap2Data = (byte*)bitmap2Data.Scan0.ToPointer();
                            // Shared across the parallel iterations; it is only ever set to true,
                            // so concurrent writes all store the same value.
                            bool isDiffarea = false;

                            // Each iteration starts at one byte offset between 0 and
                            // frameSizeInBytes - pixelSizeInBytes and compares the four bytes
                            // beginning there in both frames. The return inside the lambda ends
                            // only that iteration, not the loop.
                            Parallel.For(0, frameSizeInBytes - pixelSizeInBytes, counter =>
                            {
                                byte* ptrBitmap1 = scan0Bitmap1Data + counter;
                                byte* ptrBitmap2 = scan0Bitmap2Data + counter;

                                if (*ptrBitmap1 != *ptrBitmap2 || *(ptrBitmap1 + 1) != *(ptrBitmap2 + 1) || *(ptrBitmap1 + 2) != *(ptrBitmap2 + 2) || *(ptrBitmap1 + 3) != *(ptrBitmap2 + 3))
                                {
                                    isDiffarea = true;
                                    return;
                                }
                                return;
                            });

                            // The bits are unlocked only after Parallel.For has returned, so no
                            // iteration is still reading through the pointers.
                            previousFrame.UnlockBits(bitmap1Data);
                            currentFrame.UnlockBits(bitmap2Data);
                            
                            return isDiffarea;
                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Any failure in locking or scanning is logged and reported as a change,
                        // so the caller will send the frame rather than skip it.
                        GlobalData.logger.LogError("IsDifferenceArea lock bytes ex:" + ex.Message);
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        private static Image Resize(Image image, double newSize)
        {
            // The target size is truncated by the int cast, for example 1366 * 0.75 = 1024.5
            // becomes 1024.
            var destRect = new Rectangle(0, 0, (int)(image.Width * newSize), (int)(image.Height * newSize));
            var destImage = new Bitmap((int)(image.Width * newSize), (int)(image.Height * newSize));

            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (var graphics = Graphics.FromImage(destImage))
            {
                // Low interpolation, no smoothing and high-speed compositing trade quality for
                // speed, which suits frames resized again and again.
                graphics.InterpolationMode = InterpolationMode.Low;
                graphics.CompositingMode = CompositingMode.SourceOver;
                graphics.CompositingQuality = CompositingQuality.HighSpeed;
                graphics.SmoothingMode = SmoothingMode.None;
                graphics.PixelOffsetMode = PixelOffsetMode.HighSpeed;
                using var wrapMode = new ImageAttributes();
                // TileFlipXY mirrors the source at its edges while sampling, so border pixels are
                // not blended with transparent black and no dark fringe appears.
                wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
            }

            return destImage;
        }

        /// <summary>
        /// Runs a command and returns its standard output, an empty string if it wrote nothing, or
        /// null if starting or reading failed.
        /// </summary>
        public static string GetProcessOutput(string command, string args, bool isShellExecute)
        {
            string outputStr = string.Empty;
            using (Process process = new Process())
            {
                process.StartInfo = new ProcessStartInfo()
                {
                    FileName = command,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    UseShellExecute = isShellExecute
                };

                if (!string.IsNullOrEmpty(args))
                {
                    process.StartInfo.Arguments = args;
                }

                try
                {
                    process.Start();

                    // ReadToEnd blocks until the child closes its output, so the loop usually runs
                    // once. The method does not wait for the process to exit.
                    while (!process.StandardOutput.EndOfStream)
                    {
                        outputStr += process.StandardOutput.ReadToEnd();
                    }

                    return outputStr;
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("GetProcessOutput error:" + ex.Message);
                    return null;
                }
            }
        }

        public static GatewayModel GetIPAddress()
        {
            // Builds the path from the service folder with the OS separator, for example "C:\svc"
            // plus "\" plus "ip.rp"; SetGatewayModel writes to the same path.
            var path = GlobalData.ServiceFolder + (GlobalData.CurrentOS == OSType.Windows ? "\\" : "/") + "ip.rp";
            if (File.Exists(path))
            {
                return GatewayModel.GetData(path);
            }
            // A missing file gives null, so callers must handle the case where no gateway data has
            // been saved yet.
            return null;
        }

        /// <summary>
        /// Extension method that overwrites the file with the model serialized as JSON; returns
        /// false and logs if the write fails.
        /// </summary>
        public static bool SetGatewayModel(this GatewayModel model)
        {
            var path = GlobalData.ServiceFolder + (GlobalData.CurrentOS == OSType.Windows ? "\\" : "/") + "ip.rp";

            try
            {
                File.WriteAllText(path, JsonConvert.SerializeObject(model));
                return true;
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("setgatewaymodel ex:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Merges an incoming adapter list into GlobalData.Adapters. An empty incoming list only
        /// turns history watching off on the existing entries, which all stay in the list. With no
        /// stored list, the incoming list becomes the stored list by reference.
        /// </summary>
        public static void ChangeAdapters(List<AdapterDto> newAdapters)
        {
            if (newAdapters.Count > 0)
            {
                if ((GlobalData.Adapters != null) && (GlobalData.Adapters.Count > 0))
                {
                    // Matches stored adapters either by Id where the incoming entry has watching
                    // off, or by equal AdapterId.
                    var toRemove = GlobalData.Adapters.Where(x => newAdapters.Any(y => ((y.Id == x.Id) && !y.OnHistoryWatchOn) || y.AdapterId == x.AdapterId)).ToList();
                    if (toRemove.Count > 0)
                    {
                        // When any adapter matches, every stored adapter is reset, not only the
                        // matched ones: its connections are cleared and watching is turned off.
                        GlobalData.Adapters.ForEach(x => { x.Connections = null; x.OnHistoryWatchOn = false; });
                    }

                    // A second reset of the whole list happens when some stored adapter is being
                    // watched and the incoming list holds any adapter with a different Id.
                    var updateable = GlobalData.Adapters.Where(x => x.OnHistoryWatchOn && newAdapters.Any(y => y.Id != x.Id)).ToList();
                    if (updateable.Count > 0)
                    {
                        GlobalData.Adapters.ForEach(x => { x.Connections = null; x.OnHistoryWatchOn = false; });
                    }

                    // Takes the incoming watched adapters, except those for which every stored
                    // adapter is unwatched and shares that same Id.
                    var toDeactivateIds = newAdapters.Where(x => x.OnHistoryWatchOn && !GlobalData.Adapters.All(y => !y.OnHistoryWatchOn && y.Id == x.Id)).ToList();

                    if (toDeactivateIds.Count() > 0)
                    {
                        foreach (var item in GlobalData.Adapters.Where(x => toDeactivateIds.Any(y => y.Id == x.Id)))
                        {
                            // If the incoming list holds the same Id twice, the first entry
                            // supplies the connections.
                            var connection = newAdapters.FirstOrDefault(x => x.Id == item.Id);
                            if (connection != null)
                            {
                                item.Connections = connection.Connections;
                                item.OnHistoryWatchOn = true;
                            }
                        }
                    }

                    //activiting recordings
                    var toAdd = newAdapters.Where(x => x.OnHistoryWatchOn && GlobalData.Adapters.All(y => y.Id != x.Id)).ToList();

                    // Incoming watched adapters whose Id does not appear in the stored list are
                    // appended as the same instances, so later changes to them show up in
                    // GlobalData.
                    if (toAdd.Count() > 0)
                    {
                        GlobalData.Adapters.AddRange(toAdd);
                    }

                }
                else
                {
                    GlobalData.Adapters = newAdapters;
                }
            }
            else
            {
                if (GlobalData.Adapters != null && GlobalData.Adapters.Count > 0)
                {
                    GlobalData.Adapters.ForEach(x => x.OnHistoryWatchOn = false);
                }
            }
        }

        /// <summary>
        /// Changes the list in place and returns it. Every user other than currentName is set to
        /// NotExists when removed is true and to Logout otherwise; then the first entry named
        /// currentName is set to Login, or a new Login entry for this device is appended.
        /// </summary>
        private static List<UserNameDto> ChangeStatus(List<UserNameDto> userNames, string currentName, bool removed)
        {
            if (removed)
            {
                foreach (var item in userNames.Where(x => x.Username != currentName))
                {
                    item.LoggingState = UserEnum.NotExists;
                }
            }
            else
            {
                foreach (var item in userNames.Where(x => x.Username != currentName))
                {
                    item.LoggingState = UserEnum.Logout;
                }
            }

            var curr = userNames.FirstOrDefault(x => x.Username == currentName);

            if (curr != null)
            {
                curr.LoggingState = UserEnum.Login;
            }
            else
            {
                userNames.Add(new UserNameDto()
                {
                    Username = currentName,
                    DeviceGuid = GlobalData.DeviceId,
                    LoggingState = UserEnum.Login
                });
            }

            return userNames;
        }

        /// <summary>
        /// Marks as NotExists every user whose name is not in interimName, using exact,
        /// case-sensitive string matching; users on the list keep their state.
        /// </summary>
        private static List<UserNameDto> ChangeStatus(List<UserNameDto> userNames, List<string> interimName)
        {
            foreach (var item in userNames.Where(x => !interimName.Contains(x.Username)))
            {
                item.LoggingState = UserEnum.NotExists;
            }

            return userNames;
        }

        /// <summary>
        /// Works out login states from the stored users, the names seen now and the current user.
        /// For example, stored [a,b,c], seen [a,b] and current a give a Login, b Logout and c
        /// NotExists. Returns null when both lists are null or empty.
        /// </summary>
        public static List<UserNameDto> ChangeUsernamesStates(List<UserNameDto> userNames, List<string> interimNames, string currentUserName)
        {
            if ((userNames != null && userNames.Count > 0) && (interimNames != null && interimNames.Count > 0))
            {
                userNames = ChangeStatus(userNames, currentUserName, false);
                userNames = ChangeStatus(userNames, interimNames);
            }
            else if (userNames != null && userNames.Count > 0)
            {
                // With no seen names, every stored user except the current one becomes NotExists.
                userNames = ChangeStatus(userNames, currentUserName, true);
            }
            else if (interimNames != null && interimNames.Count > 0)
            {
                // With no stored users, a new list is built with every seen name set to Logout,
                // and the current user is then added as Login.
                userNames = interimNames.Select(x => new UserNameDto()
                {
                    DeviceGuid = GlobalData.DeviceId,
                    LoggingState = UserEnum.Logout,
                    Username = x
                }).ToList();

                userNames.Add(new UserNameDto()
                {
                    DeviceGuid = GlobalData.DeviceId,
                    LoggingState = UserEnum.Login,
                    Username = currentUserName
                });
            }
            else
            {
                return null;
            }

            return userNames;
        }

        internal static void ChangeMonitoringSetting(string monitoringJson)
        {
            try
            {
                // On malformed JSON the old settings stay in place and the error is only logged.
                GlobalData.MonitoringSettings = JsonConvert.DeserializeObject<MonitoringClass>(monitoringJson);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("ChangeMonitoringSetting error:" + ex.Message);
            }
        }

        /// <summary>
        /// Always false on Linux. On Windows the result only tells whether the remote executable
        /// file exists under the agent home; no process is checked.
        /// </summary>
        public static bool IsRemoteRunning()
        {
            if (GlobalData.CurrentOS == OSType.Linux)
            {
                return false;
            }

            return File.Exists(GlobalData.PATH_AGENT_HOME + "\\remoteservices\\welreTix.remote.exe");
        }

        /// <summary>
        /// On Windows, opens the named machine-store RSA container and returns its modulus and
        /// exponent as RemoteKey JSON. Returns null when export fails or either part is empty.
        /// </summary>
        public static string GetKey(string name)
        {
            if (GlobalData.CurrentOS == OSType.Linux)
            {
                return new Linux.RSALinuxProvider(name).LoadKeyString();
            }

            // The 1024-bit size applies when a container of this name is created.
            const int PROVIDER_RSA_FULL = 1024;
            CspParameters cspParams = new CspParameters();
            
            cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
            cspParams.KeyContainerName = name;

            using RSACryptoServiceProvider rsa1 = new RSACryptoServiceProvider(PROVIDER_RSA_FULL, cspParams);
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();

            RSAParameters _privateKey;

                
            try
            {
                // Passing false exports only the public parameters, so the value holds the modulus
                // and exponent and no private key.
                _privateKey = rsa1.ExportParameters(false);
            }
            catch (Exception e)
            {
                GlobalData.logger.LogError("Utils GetKey:" + e.Message);
                return null;                
            }

            if (_privateKey.Modulus != null && _privateKey.Modulus.Length > 0 && _privateKey.Exponent != null && _privateKey.Exponent.Length > 0)
            {
                return JsonConvert.SerializeObject(new RemoteKey()
                {
                    Exponent = _privateKey.Exponent,
                    Modulo = _privateKey.Modulus
                });
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Splits the input into blocks of KeySize/8 bytes, decrypts each with PKCS#1 v1.5 (false
        /// means no OAEP), joins the results and decodes them as UTF-8. For example, a 2048-bit key
        /// gives 256-byte blocks, so 768 bytes make three blocks.
        /// </summary>
        public static string DecryptKey(byte[] val, string name)
        {
            var key = new RSACryptoServiceProvider(
                2048,
                new CspParameters { Flags = CspProviderFlags.UseMachineKeyStore, KeyContainerName = name }
            );

            //decryption part
            long dwSize = key.KeySize / 8;
            // Integer division leaves out any trailing partial block; for example, 600 bytes with
            // 256-byte blocks give count 2, and bytes 512 to 599 are never read.
            long count = (int)(val.Length / dwSize); //chuncks
            byte[] n_cdata = new byte[0];

            for (int i = 0; i < count; i++)
            {
                byte[] bytes = Take(val, i * dwSize, dwSize);
                byte[] bytesDecrypted = null;
                try
                {
                    bytesDecrypted = key.Decrypt(bytes, false);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("DecryptKey: " + ex.ToString());
                    // One failing block makes the whole result null, so no partial plaintext is
                    // ever returned.
                    return null;
                }
                n_cdata = Join(n_cdata, bytesDecrypted);
            }
            return Encoding.UTF8.GetString(n_cdata);
        }

        /// <summary>
        /// Encrypts UTF-8 content in 100-byte chunks with PKCS#1 v1.5 and returns the Base64 of the
        /// joined ciphertext blocks. 100 bytes is below the padding limit for both 1024-bit (117
        /// bytes) and 2048-bit (245 bytes) keys.
        /// </summary>
        public static string Encrypt(string content, string name)
        {
            var rsa = new RSACryptoServiceProvider(
                2048,
                new CspParameters { Flags = CspProviderFlags.UseMachineKeyStore, KeyContainerName = name }
            );

            byte[] source = Encoding.UTF8.GetBytes(content);

            byte[] bncdata = new byte[0];

            // For example, 250 bytes make two full chunks here (offsets 0 and 100); the remaining
            // 50 are handled after the loop.
            for (int i = 0; i < source.Length / 100; i++)
            {
                try
                {
                    byte[] itm = Take(source, i * 100, 100);
                    byte[] encrypted = new byte[0];
                    try
                    {
                        // If encryption fails, encrypted stays an empty array, so that chunk adds
                        // nothing and the output simply gets shorter.
                        encrypted = rsa.Encrypt(itm, false); ;
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogError("Encrypt ex" + ex.Message);
                    }

                    bncdata = Join(bncdata, encrypted);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("Encrypt Inner ex " + ex.Message);
                    return null;
                }
            }

            if (source.Length % 100 > 0)//not dividable by 100
            {
                // The remainder length is the total minus the whole chunks, for example 250 - 200
                // = 50 bytes copied from offset 200. With a 2048-bit key this gives three 256-byte
                // blocks, 768 bytes in all.
                byte[] last = new byte[source.Length - (source.Length / 100 * 100)];
                Array.Copy(source, source.Length / 100 * 100, last, 0, last.Length);
                byte[] encryptedLast = new byte[0];
                try
                {
                    encryptedLast = rsa.Encrypt(last, false); ;
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("Encrypt Last ex" + ex.Message);
                }
                bncdata = Join(bncdata, encryptedLast);
            }

            return Convert.ToBase64String(bncdata);
        }

        /// <summary>
        /// Allocates a new array each time and leaves both inputs unchanged, so a loop that joins n
        /// blocks copies the growing prefix again on every pass.
        /// </summary>
        public static byte[] Join(byte[] arr, byte[] arrJoin)
        {
            byte[] arrComb = new byte[arr.Length + arrJoin.Length];
            Array.Copy(arr, arrComb, arr.Length);
            Array.Copy(arrJoin, 0, arrComb, arr.Length, arrJoin.Length);

            return arrComb;
        }

        /// <summary>
        /// Copies size bytes starting at offset part. Array.Copy throws if part + size passes the
        /// end of src, which is why callers only ask for whole blocks.
        /// </summary>
        public static byte[] Take(byte[] src, long part, long size)
        {
            var dst = new byte[size];
            Array.Copy(src, part, dst, 0, size);

            return dst;
        }

        /// <summary>
        /// Like DecryptKey, but the block size is fixed at 128 bytes, which matches a 1024-bit key
        /// such as the one GetKey exports; the provider is disposed when done.
        /// </summary>
        public static string DecryptKeyPart(byte[] array, string name)
        {
            //decryption part
            long dwSize = 128, count = (int)(array.Length / dwSize); //chuncks
            byte[] n_cdata = new byte[0];

            const int PROVIDER_RSA_FULL = 1024;
            CspParameters cspParams = new CspParameters();
            cspParams.Flags = CspProviderFlags.UseMachineKeyStore;
            cspParams.KeyContainerName = name;

            using (RSACryptoServiceProvider rsaprovider = new RSACryptoServiceProvider(PROVIDER_RSA_FULL, cspParams))
            {

                for (int i = 0; i < count; i++)
                {
                    byte[] bytes = Utils.Take(array, i * dwSize, dwSize);
                    byte[] bytesDecrypted = null;

                    try
                    {
                        bytesDecrypted = rsaprovider.Decrypt(bytes, false);
                    }
                    catch (Exception)
                    {
                        GlobalData.logger.LogError("Utils DecryptKey ex ");
                        return null;
                    }

                    n_cdata = Join(n_cdata, bytesDecrypted);
                }

                return Encoding.UTF8.GetString(n_cdata);
            }
        }

        /// <summary>
        /// Adds an Allow FullControl rule for the first foreground session's user. It also returns
        /// true when there is no session or no user name, even though nothing was changed then.
        /// </summary>
        public static bool AllowDirectory(string path)
        {
            var forages = ForeGroundSession.GetSessions();
            if (forages != null && forages.Count > 0)
            {
                var user = forages.FirstOrDefault()?.Name;

                if (user != null)
                {
                    var dInfo = new DirectoryInfo(path);
                    if (dInfo != null)
                    {
                        DirectorySecurity dSecurity = null;

                        try
                        {
                            // Reading and writing the ACL happen in one try block, so a failure at
                            // either step is logged and returns false.
                            dSecurity = dInfo.GetAccessControl();
                            dSecurity.AddAccessRule(new FileSystemAccessRule(user,
                                                                            FileSystemRights.FullControl,
                                                                            AccessControlType.Allow));
                            dInfo.SetAccessControl(dSecurity);
                        }
                        catch (Exception ex)
                        {
                            GlobalData.logger.LogError("AllowDirectory ex:" + ex.Message);
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Removes an Allow FullControl rule built the same way as in AllowDirectory, so it undoes
        /// that grant for the same first-session user.
        /// </summary>
        public static bool DissalowDirectory(string path)
        {
            var forages = ForeGroundSession.GetSessions();
            if (forages != null && forages.Count > 0)
            {
                var user = forages.FirstOrDefault()?.Name;

                if (user != null)
                {
                    var dInfo = new DirectoryInfo(path);
                    if (dInfo != null)
                    {
                        DirectorySecurity dSecurity = null;

                        try
                        {
                            dSecurity = dInfo.GetAccessControl();
                            dSecurity.RemoveAccessRule(new FileSystemAccessRule(user,
                                                                            FileSystemRights.FullControl,
                                                                            AccessControlType.Allow));
                            dInfo.SetAccessControl(dSecurity);
                        }
                        catch (Exception ex)
                        {
                            GlobalData.logger.LogError("DissAllowDirectory ex:" + ex.Message);
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the first adapter IP whose KVM probe gives null or empty, paired with a null
        /// value. If every probe gives text, the result is an empty key with a null value. With no
        /// IPs at all, the value carries the error text instead.
        /// </summary>
        public static async Task<KeyValuePair<string, string>> GetConnectionsString(Guid slaveId)
        {
            var ips = await GlobalData.Connection.GetAdaptersIp(slaveId);
            if (ips != null && ips.Count > 0)
            {
                foreach (var ip in ips)
                {
                    var con = KVmConnect(ip);

                    if (string.IsNullOrEmpty(con))
                    {
                        return new KeyValuePair<string, string>(ip, null);
                    }

                    // An IP whose probe returned text is only logged, and the search moves on to
                    // the next IP.
                    GlobalData.logger.LogInformation("GetConnectionsString: " + ip + " check: " + con);
                }

                return new KeyValuePair<string, string>("", null);
            }
            else
            {
                return new KeyValuePair<string, string>("", "adapter not found");
            }
        }

        public static string KVmConnect(string ip)
        {
            // Probes port 16994 of the given IP and returns the text the probe reports.
            var vncClient = new VncClients(16, 8, 30000);

            var size = vncClient.TestConnection(ip, 16994);

            if (size == null)
            {
                return null;
            }

            // "need ssl" is turned into null as well, so GetConnectionsString treats it like a
            // null result and picks that IP.
            if (size != null && size == "need ssl")
            {
                return null;
            }

            return size;
        }

        /// <summary>
        /// Searches TrustedPublisher, TrustedPeople, Root and AuthRoot in the LocalMachine stores,
        /// in that order, and returns the first match. Find with validOnly true returns only
        /// certificates that pass validation.
        /// </summary>
        internal static X509Certificate2 GetCert(string name, string subject = null, List<string> oids = null)
        {
            var stores = new[] { StoreName.TrustedPublisher, StoreName.TrustedPeople, StoreName.Root, StoreName.AuthRoot };

            foreach (var store in stores)
            {
                using (var x509Store = new X509Store(store, StoreLocation.LocalMachine))
                {
                    x509Store.Open(OpenFlags.ReadOnly);
                    var col = x509Store.Certificates.Find(X509FindType.FindBySubjectName, name, true);

                    foreach (var item in col)
                    {
                        X509Certificate2 foundCert = null;

                        // Find matches subject names by substring, so an exact comparison of the
                        // whole distinguished name is needed to narrow it down.
                        if (item.SubjectName.Name == name)
                        {
                            if (subject == null || item.Subject.Contains(subject))
                            {
                                if (oids != null && oids.Count > 0)
                                {
                                    // Starts with every requested OID as pending and removes each
                                    // one found among the certificate's enhanced key usages; the
                                    // certificate matches only when none are left.
                                    var pending = new List<string>(oids);
                                    foreach (X509Extension extension in item.Extensions)
                                    {
                                        if (extension is X509EnhancedKeyUsageExtension ext)
                                        {
                                            var oidss = ext.EnhancedKeyUsages.GetEnumerator();
                                            while (oidss.MoveNext())
                                            {
                                                var itss = oidss.Current;
                                                if (itss.Value != null)
                                                {
                                                    var found = pending.FirstOrDefault(y => y == itss.Value);
                                                    if (found != null)
                                                    {
                                                        pending.Remove(found);
                                                    }
                                                }

                                                // Stops scanning the usages as soon as every
                                                // requested OID has been found.
                                                if (pending.Count == 0)
                                                {
                                                    break;
                                                }
                                            }

                                            if (pending.Count == 0)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    if (pending.Count == 0)
                                    {
                                        foundCert = item;
                                    }
                                }
                                else
                                {
                                    foundCert = item;
                                }
                            }
                        }

                        x509Store.Close();

                        if (foundCert != null)
                        {
                            return foundCert;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Replaces every certificate with the same subject name in the chosen LocalMachine store.
        /// Returns true on success, false if a removal or the add failed, and null if the store
        /// could not be opened.
        /// </summary>
        internal static bool? InsertCert(X509Certificate2 cert, StoreName name)
        {
            var erg = false;

            try
            {
                using (X509Store x509Store = new X509Store(name, StoreLocation.LocalMachine))
                {
                    x509Store.Open(OpenFlags.ReadWrite);

                    foreach (var item in x509Store.Certificates)
                    {
                        if (item.SubjectName.Name == cert.SubjectName.Name)
                        {
                            try
                            {
                                x509Store.Remove(item);
                            }
                            catch (Exception ex)
                            {
                                GlobalData.logger.LogError("InsertCert remove " + cert.SubjectName + " " + name.ToString() + " ex:" + ex.Message);
                                // A failed removal skips the add, so a certificate with the same
                                // subject is never left next to the new one.
                                erg = true;
                            }
                        }
                    }

                    if (!erg)
                    {
                        try
                        {
                            x509Store.Add(cert);
                        }
                        catch (Exception ex)
                        {
                            GlobalData.logger.LogError("InsertCert add " + cert.SubjectName + " " + name.ToString() + " ex:" + ex.Message);
                            erg = true;
                        }
                    }

                    try
                    {
                        x509Store.Close();
                    }
                    catch (Exception ex)
                    {
                        // A failure to close is only logged and does not change the result.
                        GlobalData.logger.LogError("InsertCert close " + cert.SubjectName + " " + name.ToString() + " ex:" + ex.Message);
                    }
                }
                return !erg;
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("InsertCert " + cert.SubjectName + " " + name.ToString() + "ex:" + ex.Message);
                return null;
            }
        }
    }
}
