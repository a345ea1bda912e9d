/*
 * Connects to a SignalR hub for one task, joins the task's room, and answers server requests to
 * verify credentials or device reachability until the server ends the session. Initialize(bool,
 * string, string) builds and starts the connection, then registers handlers through
 * Initialize(string) and polls the shared _checked flag, which becomes true on "RemoveFromRoom"
 * and false on connection or send failure; it then stops the connection and returns that flag.
 * Non-basic devices answer "CreateSession" by checking a domain and Windows credentials. Basic
 * devices answer "CheckIp" with a MAC lookup and "CheckIpWithIdiom" by trying a remote stream, a
 * reachability check or SSH. Credentials arrive AES-encrypted and Base64-encoded, and Decode turns
 * them into plain text before use.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.Data;
using welreTix.netcore.Enum;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using static welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.MarshalObject.Win32Interop;
using System.Collections.Concurrent;

namespace welreTix.netcore.Instance
{
    public partial class CredentialsController
    {
        /// <summary>
        /// Created in Initialize(bool, string, string) and used by every handler and by the
        /// ThreadId setter, so those run only after Initialize has built it.
        /// </summary>
        HubConnection connection;
        bool _isBasicDevice = false;
        /// <summary>
        /// Chunk buffer for ReadFrame, which limits each Read call to 4096 bytes.
        /// </summary>
        private byte[] _buff = new byte[4096];
        /// <summary>
        /// Three-state outcome of Initialize: null while waiting, true once the server sends
        /// "RemoveFromRoom", false when connecting or joining the room fails.
        /// </summary>
        private bool? _checked = null;
        private bool _started = false;
        int _threadId = 0;
        string _connectionId = null;
        public int ThreadId {
            get => _threadId;
            // Stores the id, then blocks until "SessionAccepted" has been sent with the stored
            // _connectionId; any send failure is swallowed, so the setter never throws from the
            // hub call.
            internal set
            {
                _threadId = value;
                Task.Run(async () =>
                {
                    try
                    {
                        await connection.SendAsync("SessionAccepted", _connectionId);
                    }
                    catch { }
                }).Wait();
            } 
        }
        /// <summary>
        /// Returns false when the hub URL cannot be used to build a connection; otherwise it waits
        /// until _checked is set, so the result depends on the server eventually sending
        /// "RemoveFromRoom" or on a failure.
        /// </summary>
        public async Task<bool> Initialize(bool isBasicdevice,string url, string taskId)
        {
            _isBasicDevice = isBasicdevice;
            try
            {
                connection = new HubConnectionBuilder().WithUrl(url).WithAutomaticReconnect().Build();
            }
            catch
            {
                return false;
            }
            if (connection != null)
            {
                // ContinueWith with an async lambda completes at the lambda's first await, not
                // when the room join finishes, so the polling loop below is what actually waits
                // for the outcome.
                await connection.StartAsync().ContinueWith(async e =>
                {
                    if (connection.State != HubConnectionState.Connected)
                        _checked = false;
                    else
                    {
                        try
                        {
                            await connection.SendAsync("AssignToRoom", taskId);
                            // Handlers are registered only after the room join was sent, and only
                            // when the connection reached the Connected state.
                            Initialize(taskId);
                        }
                        catch
                        {
                            _checked = false;
                        }
                    }
                });
                // Checks every 100 ms; a handler running on the hub's callback sets _checked,
                // which ends this wait.
                while (_checked == null)
                    await Task.Delay(100);
                // Keeps retrying StopAsync while the connection still reports Connected, leaving
                // the loop after the first stop that does not throw.
                while (connection.State == HubConnectionState.Connected)
                {
                    try
                    {
                        await connection.StopAsync();
                    }
                    catch
                    {
                        continue;
                    }
                    break;
                }
                return _checked.Value;
            }
            return false;
        }

        /// <summary>
        /// Reused by ReadLine and ReadFrame on every call, so two reads on this instance must not
        /// run at the same time.
        /// </summary>
        private MemoryStream _linems = new MemoryStream(1024);
        private MemoryStream _jpegms = new MemoryStream(65535);
        private void Initialize(string taskId)
        {
            if (!_isBasicDevice)
            {
                // When dto or its user name or password is null or empty, the handler sends no
                // reply at all.
                connection.On<string, CredentialsDto>("CreateSession", async (connectionId, dto) =>
                {
                    
                    if (dto != null && !string.IsNullOrEmpty(dto.UserName) && !string.IsNullOrEmpty(dto.Password))
                    {
                        string domain = null;
                        // A supplied domain must be found in Active Directory; without one, the
                        // local machine name is used as the domain for the logon check.
                        if (dto.DomainName != null)
                        {
                            if (CheckDomain(dto.DomainName))
                                domain = dto.DomainName;
                            else
                            {
                                await connection.SendAsync("SessionRejected", connectionId, CredentialsErrorEnum.DomainNotFound);
                                return;
                            }
                        }
                        else
                            domain = System.Environment.MachineName;

                        string userName = Decode(dto.UserName);
                        string password = Decode(dto.Password);
                        // Decode returns null on any decryption or Base64 failure, so
                        // undecryptable input is reported as UserNotFound rather than throwing.
                        if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
                        {
                            var error = CheckCredentials(domain, userName, password);
                            if (error != null)
                            {
                                await connection.SendAsync("SessionRejected", connectionId, error);
                                return;
                            }
                            else
                            {
                                await connection.SendAsync("SessionAccepted", connectionId);
                                return;
                            }
                        }
                        else
                        {
                            await connection.SendAsync("SessionRejected", connectionId, CredentialsErrorEnum.UserNotFound);
                            return;
                        }
                    }
                });
            }
            else
            {
                // Reply depends on the CheckIp result: a non-empty MAC or null goes to
                // "CheckedIp", while an empty string, meaning the address did not answer with OK
                // or no MAC was found, goes to "ChekedIpRejected" with NotAlloud.
                connection.On<string, string>("CheckIp", async (connectionId, ipAddress) =>
                {
                    
                    if (!string.IsNullOrEmpty(connectionId) && !string.IsNullOrEmpty(ipAddress))
                    {
                        var mac = CheckIp(ipAddress);
                        if (!string.IsNullOrEmpty(mac))
                            await connection.SendAsync("CheckedIp", new IpData() { IpAdress = ipAddress, Mac = mac });
                        else if (mac == null)
                            await connection.SendAsync("CheckedIp", new IpData() { IpAdress = ipAddress, Mac = mac });
                        else
                            await connection.SendAsync("ChekedIpRejected", taskId, ipAddress, CredentialsErrorEnum.NotAlloud);
                    }
                    else
                        await connection.SendAsync("ChekedIpRejected", taskId, ipAddress, CredentialsErrorEnum.UserNotFound);
                });
                connection.On<string, string, CredentialsDto>("CheckIpWithIdiom", async (connectionId, ip, data) =>
                {
                    // Requires a connection id, an address and data with a non-empty DeviceId; any
                    // missing piece is rejected as UserNotFound.
                    if (!string.IsNullOrEmpty(connectionId) && !string.IsNullOrEmpty(ip) && data != null && data.DeviceId != Guid.Empty)
                    {
                        // WebView skips credentials entirely and passes null user and password on;
                        // the other types need both fields present and decryptable.
                        if (data.ArtId == ArtOfProgrammingType.WebView || (!string.IsNullOrEmpty(data.UserName) && !string.IsNullOrEmpty(data.Password)))
                        {
                            string userName = data.ArtId == ArtOfProgrammingType.WebView ? null : Decode(data.UserName);
                            string password = data.ArtId == ArtOfProgrammingType.WebView ? null : Decode(data.Password);
                            if (data.ArtId == ArtOfProgrammingType.WebView || (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password)))
                            {
                                // Only Remote, WebView and Ssh produce a reply; any other ArtId
                                // value falls through and nothing is sent back.
                                switch (data.ArtId)
                                {
                                    case ArtOfProgrammingType.Remote:
                                        // The device address is passed as the URL, and a null
                                        // result means the stream was reached and is reported as
                                        // accepted.
                                        var pair = CreateRemoteSession(userName, password, data.DomainName, ip);
                                        if (pair != null)
                                            await connection.SendAsync("ChekedIpRejected", taskId, ip, pair.Value);
                                        else
                                            await connection.SendAsync("CheckedIpWithIdiom", taskId, ip, data);
                                        break;
                                    case ArtOfProgrammingType.WebView:
                                        if (Ping(ip))
                                            await connection.SendAsync("CheckedIpWithIdiom", taskId, ip, data);
                                        else
                                            await connection.SendAsync("ChekedIpRejected", taskId, ip, CredentialsErrorEnum.NotAlloud);
                                        break;
                                    case ArtOfProgrammingType.Ssh:
                                        var pair01 = await CreateSsh(data.DomainName, userName, password, ip);
                                        if (pair01 != null)
                                            await connection.SendAsync("ChekedIpRejected", taskId, ip, pair01.Value);
                                        else
                                            await connection.SendAsync("CheckedIpWithIdiom", taskId, ip, data);
                                        break;
                                }
                            }
                            else
                                await connection.SendAsync("ChekedIpRejected", taskId, ip, CredentialsErrorEnum.UserNotFound);
                        }
                        else
                            await connection.SendAsync("ChekedIpRejected", taskId, ip, CredentialsErrorEnum.UserNotFound);
                    }
                    else
                        await connection.SendAsync("ChekedIpRejected", taskId, ip, CredentialsErrorEnum.UserNotFound);
                });
            }
            // The server's "RemoveFromRoom" is the success signal that ends the wait in
            // Initialize(bool, string, string).
            connection.On<string>("RemoveFromRoom", roomId =>
            {
                _checked = true;
            });
            // Answers the server's "SessionAccepted" by asking to leave the task's room, which
            // leads to the "RemoveFromRoom" reply handled above.
            connection.On("SessionAccepted", async () =>
            {
                await connection.SendAsync("RemoveFromRoom", taskId);
            });
        }

        /// <summary>
        /// Returns null for success. An address containing "rtsp" is returned as success without
        /// any request being made. Otherwise the first multipart frame is read from the address
        /// with the given credentials.
        /// </summary>
        private CredentialsErrorEnum? CreateRemoteSession(string userName, string password, string domain, string url, bool isProxy = false)
        {
            var bi = new MemoryStream(1024);
            if (!url.Contains("rtsp"))
            {
                using (var wc = new WebClient())
                {
                    // With isProxy the credentials go to the proxy instead of the target; the
                    // domain is included only when it is non-empty.
                    if (isProxy)
                    {
                        if (string.IsNullOrEmpty(domain))
                            wc.Proxy.Credentials = new NetworkCredential(userName, password);
                        else
                            wc.Proxy.Credentials = new NetworkCredential(userName, password, domain);
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(domain))
                            wc.Credentials = new NetworkCredential(userName, password);
                        else
                            wc.Credentials = new NetworkCredential(userName, password, domain);
                    }
                    try
                    {
                        using (var s = wc.OpenRead(url))
                        {
                            int startIndex;
                            var ctype = wc.ResponseHeaders["Content-Type"];
                            // Takes the text after "boundary=", whose 9 characters are skipped:
                            // for "multipart/x-mixed-replace; boundary=--frame" the boundary is
                            // "--frame".
                            startIndex = ctype.LastIndexOf("boundary=");
                            string boundary;
                            if (startIndex >= 0)
                                boundary = ctype.Substring(startIndex + 9);
                            else
                                boundary = "--BoundaryString";
                            int counter = 7000;

                            ctype = ReadLine(s);
                            // Dashes are removed on both sides, so "--frame" and "frame" count as
                            // the same boundary.
                            if (ctype.Replace("-", "") == boundary.Replace("-", ""))
                            {
                                ctype = ReadLine(s);
                                ctype = ReadLine(s);

                                // Expects the second header line after the boundary to end in the
                                // frame length: for "Content-Length: 5120" the text after the last
                                // ':' is " 5120", which int.Parse accepts as 5120.
                                startIndex = ctype.LastIndexOf(':');
                                ctype = ctype.Substring(startIndex + 1);

                                var remaining_bytes = int.Parse(ctype);

                                // Two more lines are consumed before the frame bytes start, so the
                                // stream must have exactly that layout.
                                ReadLine(s);
                                ctype = ReadLine(s);

                                var count=ReadFrame(s, remaining_bytes);
                                // A non-empty frame counts as success; an empty frame, a null
                                // frame or a boundary mismatch ends in UserNotFound below.
                                if(count!=null)
                                {
                                    if(count.Length==0)
                                    {
                                        if (counter > 0)
                                            counter--;
                                        else
                                            return CredentialsErrorEnum.UserRejection;
                                    }
                                    else
                                        return null;
                                }
                            }
                            else
                            {
                                if (counter > 0)
                                    counter--;
                                else
                                    return CredentialsErrorEnum.UserRejection;
                            }
                        }
                        return CredentialsErrorEnum.UserNotFound;
                    }
                    catch(Exception ex)
                    {
                        return CredentialsErrorEnum.NotAlloud;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads bytes up to '\n' and drops every '\r', so "abc\r\n" gives "abc". Returns null when
        /// the stream ends before a newline, and decodes the bytes as ASCII.
        /// </summary>
        private string ReadLine(Stream stream)
        {
            _linems.SetLength(0);
            _linems.Position = 0;
            int data = stream.ReadByte();
            while (data != '\n')
            {
                if (data == -1)
                {
                    return null;
                }
                if (data != '\r')
                {
                    _linems.WriteByte((byte)data);
                }
                data = stream.ReadByte();
            }
            return Encoding.ASCII.GetString(_linems.ToArray());
        }
        /// <summary>
        /// Collects up to length bytes in chunks of at most 4096. For 10000 it reads 4096, 4096 and
        /// 1808, and then a zero-length read ends the loop. An early end of stream returns the
        /// shorter data, and an exception returns null.
        /// </summary>
        private byte[] ReadFrame(Stream s, int length)
        {
            int i = 0;
            int cnt = 0;
            _jpegms.SetLength(0);
            _jpegms.Position = 0;
            try
            {
                while (true)
                {
                    int leftToRead = length - i;
                    cnt = s.Read(_buff, 0, Math.Min(leftToRead, _buff.Length));
                    if (leftToRead == 0 || cnt == 0)
                        break;
                    _jpegms.Write(_buff, 0, cnt);
                    i += cnt;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
            return _jpegms.ToArray();
        }
        private bool Ping(string ip)
        {
            // True only when IpTransformation.GetCode reports HTTP 200 for the address.
            return IpTransformation.GetCode(ip) == System.Net.HttpStatusCode.OK;
        }
        /// <summary>
        /// Returns the MAC text when one is found. Returns null when the lookup gives an empty
        /// string, and "" when the address does not answer OK or the lookup gives null.
        /// </summary>
        private string CheckIp(string ipAddress)
        {
            if (IpTransformation.GetCode(ipAddress) == System.Net.HttpStatusCode.OK)
            {
                var PAddress = IpTransformation.GetMacAddress(ipAddress);
                if (PAddress != null)
                {
                    if (PAddress == "")
                        return null;
                    else
                        return PAddress;
                }
                else
                    return "";
            }
            else
                return "";
        }

        private bool StartProcess(string domaimnName, string userName, string password)
        {
            return false;
        }

        /// <summary>
        /// Every OS value goes through GetToken. A Key of -1 with a non-zero handle is success
        /// (null), a zero handle gives NotAlloud, and any other pair gives UserRejection.
        /// </summary>
        private CredentialsErrorEnum? CheckCredentials(string domainName, string userName, string password)
        {
            var ret = new KeyValuePair<int,nint>();
            switch (GlobalData.CurrentOS)
            {
                case OSType.Windows:
                default:
                    ret = GetToken(domainName, userName, password);
                    break;
            }
            if(ret.Key==-1 && ret.Value != IntPtr.Zero)
                return null;
            else if (ret.Value == IntPtr.Zero)
                return CredentialsErrorEnum.NotAlloud;
            else
                return CredentialsErrorEnum.UserRejection;
        }

        /// <summary>
        /// Treats the domain as existing when an LDAP search from its root finds at least one user
        /// object with at least one property; errors while building the searcher or searching are
        /// logged and give false.
        /// </summary>
        private bool CheckDomain(string domainName)
        {
            var domainADEntry = new DirectoryEntry("LDAP://" + domainName);
            DirectorySearcher adSearcher = null;
            try
            {
                adSearcher = new DirectorySearcher(domainADEntry);
            }
            catch (Exception e)
            {
                GlobalData.logger.LogError("CheckDomain searcher:" + e.Message);
                return false;
            }

            // Note: DirectorySearcher expects an LDAP syntax instead of a typical SQL syntax for its searches
            adSearcher.PageSize = 1000;
            adSearcher.Filter = "(&(objectCategory=Person)(objectClass=user))"; // return all Active Directory users
            adSearcher.SearchScope = SearchScope.Subtree; // Quick note about SearchScope: SearchScope.OneLevel looks at the single org unit specified. SearchScope.Subtree looks recursively through specified source.

            if (adSearcher != null)
            {
                SearchResult adSearchResult = null;
                try
                {
                    adSearchResult = adSearcher.FindOne();
                }
                catch (Exception e)
                {
                    GlobalData.logger.LogError("CheckDomain find result:" + e.Message);
                    return false;
                }
                if (adSearchResult != null)
                {
                    int totalItemReturned = adSearchResult.Properties.Count;
                    if (totalItemReturned > 0)
                    {
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Used for both user names and passwords: Base64-decodes the input and decrypts it with
        /// AES using the fixed key and IV and the AesManaged defaults (CBC mode, PKCS7 padding).
        /// The result is read as text.
        /// </summary>
        private string Decode(string userName)
        {
            var AES256KeyString = "<AES256-KEY-BASE64>";
            var AES256IVString = "<AES256-IV-BASE64>";
            byte[] key = Convert.FromBase64String(AES256KeyString);
            byte[] iv = Convert.FromBase64String(AES256IVString); // This can be any byte array of length 16

            using (var managed = new AesManaged())
            {
                try
                {
                    managed.Key = key;
                    managed.IV = iv;
                    
                    ICryptoTransform decryptor = managed.CreateDecryptor(managed.Key, managed.IV);

                    using (MemoryStream memStream = new MemoryStream(Convert.FromBase64String(userName)))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader streamReader = new StreamReader(cryptoStream))
                            {
                                return streamReader.ReadToEnd();
                            }
                        }
                    }
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
