/*
 * Builds and parses UTF-8 text messages shaped like HTTP upgrade requests, plus a WebSocket frame
 * header and a standard 101 handshake response. Every builder writes the request line "GET /
 * m4aremote HTTP / 1.1" and then "Name: value" rows, each ended by CRLF. Each parser decodes the
 * bytes, checks for that request line and "Connection: Upgrade", splits on CRLF, drops the leading
 * rows and reads fields by fixed position, using a shift counter where rows are optional. Builders
 * and parsers pair up, so a change to one side's row order must be made on the other too.
 * GlobalData.ResellerId and MandantId are written into some messages and checked against on
 * receipt.
 */
using welreTix.netcore.Data.RemoteObjects.Signalling;
using welreTix.netcore.Data.RemoteObjects.WebSocketsModel;
using welreTix.netcore.Enum;
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Instance.SocketInstance.SocketClient.HandshakeVarification
{
    /// <summary>
    /// Static so that ToBigEndianBytes can be declared as an extension method on int.
    /// </summary>
    public static class AuthHeader
    {
        private static Guid _deviceId;
        /// <summary>
        /// Compiled and case-insensitive. It matches a request line, one or more header lines and
        /// the blank line, and captures each header name and value in two parallel capture lists
        /// that GetTokens walks by the same index.
        /// </summary>
        private static readonly Regex _regex = new Regex(_pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// A const, so the initializer above can use it even though it is declared later. After
        /// each colon the conditional group consumes whitespace, field_value takes the rest of the
        /// line up to CRLF, and the optional body group takes whatever follows the blank line.
        /// </summary>
        private const string _pattern = @"^(?<method>[^\s]+)\s(?<path>[^\s]+)\sHTTP\/1\.1\r\n((?<field_name>[^:\r\n]+):(?([^\r\n])\s)*(?<field_value>[^\r\n]*)\r\n)+\r\n(?<body>.+)?";

        /// <summary>
        /// Compiled and case-insensitive, built from the pattern below.
        /// </summary>
        private static readonly Regex _FlashSocketPolicyRequestRegex = new Regex(_FlashSocketPolicyRequestPattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches input that starts with "&lt;policy-file-request", then optional whitespace, then
        /// "/&gt;".
        /// </summary>
        private const string _FlashSocketPolicyRequestPattern = @"^[<]policy-file-request\s*[/][>]";
        /// <summary>
        /// Returns the first IPv4 address found on an interface that is up, is of Ethernet type and
        /// has no "virtual" in its lower-cased description. Returns null when there is none or when
        /// the lookup throws.
        /// </summary>
        private static IPAddress GetIPAddress()
        {
            // Any exception from enumerating interfaces or their properties ends in null instead
            // of propagating to the caller.
            try
            {
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                List<IPAddress> localIpAddresses = new List<IPAddress>();

                // Interfaces whose status is not Up, that are not Ethernet (Wi-Fi, loopback and
                // the like), or whose description mentions "virtual" contribute no addresses.
                foreach (NetworkInterface ni in nics.Where(y => y.OperationalStatus == OperationalStatus.Up &&
                                                              y.NetworkInterfaceType == NetworkInterfaceType.Ethernet && !y.Description.ToLower().Contains("virtual")))
                {
                    foreach (UnicastIPAddressInformation w in ni.GetIPProperties().UnicastAddresses)
                    {
                        // Only IPv4 unicast addresses are collected; IPv6 ones are skipped.
                        if (w.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            localIpAddresses.Add(w.Address);
                        }
                    }
                }

                if (localIpAddresses.Count > 0)
                {
                    // The list is filled interface by interface, so this is the first IPv4 address
                    // of the first qualifying interface in enumeration order.
                    return localIpAddresses.FirstOrDefault();
                }
                return null;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Writes the request line, Host=url, Connection, TimeStamp, Key=deviceId, Key1=taskId,
        /// Key2=session, Key3=hash, Origin=host, Protocol=framesession and Location=url. It returns
        /// null instead when GetIPAddress finds no qualifying local IPv4 address; the address
        /// itself is not used.
        /// </summary>
        public static Byte[]? Create(string url, string host, string hash, Guid deviceId, Guid taskId, string session, string framesession)
        {
            if (GetIPAddress() != null)
            {
                // Each key carries its own ": " suffix, so an entry serializes as Key+Value. The
                // comparer ignores case, so two labels that differ only in case would count as a
                // duplicate and Add would throw ArgumentException.
                Dictionary<string, string> dict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                string myheaderstring = "";
                // The request line is stored as a key with an empty value, so it serializes as the
                // bare line.
                dict.Add($"GET / m4aremote HTTP / 1.1", "");
                dict.Add($"Host: ", url);
                dict.Add($"Connection: Upgrade", "");
                // UtcNow with four fractional-second digits, e.g. "20.02.2023 04:25:19:1728".
                // Receivers either parse it or only check that the row is present.
                dict.Add("TimeStamp: ", DateTime.UtcNow.ToString("dd.MM.yyyy hh:mm:ss:ffff"));
                dict.Add("Sec-WebSocket-Key: ", deviceId.ToString());
                dict.Add("Sec-WebSocket-Key1: ", taskId.ToString());
                dict.Add("Sec-WebSocket-Key2: ", $"{session}");
                dict.Add("Sec-WebSocket-Key3: ", hash);
                dict.Add("Origin: ", host);
                dict.Add($"Sec-WebSocket-Protocol: ", framesession);
                dict.Add($"Sec-WebSocket-Location: ", url);

                // Rows are concatenated in the order they were added, each ending in CRLF. The
                // receiver's Split("\r\n") therefore yields one extra empty element after the last
                // row, which the parsers count in their length checks.
                foreach (KeyValuePair<string, string> entry in dict)
                {
                    myheaderstring += $"{entry.Key}{entry.Value}\r\n";
                }
                return Encoding.UTF8.GetBytes(myheaderstring);
            }
            return null;
        }
        /// <summary>
        /// Pairs with ParsePingPong. It writes the request line, Connection, TimeStamp,
        /// Key=deviceId, Key1=ownId, optional Key2 and Key3, Origin=url, Protocol=session and
        /// Location=host. That is 8 to 10 CRLF rows, so the receiver gets 7 to 9 elements after
        /// Skip(2).
        /// </summary>
        public static Byte[]? CreatePing(string url, string host, Guid deviceId, Guid ownId, string session, string eventMessage = null, string? message = null)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            string myheaderstring = "";
            dict.Add($"GET / m4aremote HTTP / 1.1", "");
            dict.Add($"Connection: Upgrade", "");
            dict.Add("TimeStamp: ", DateTime.UtcNow.ToString("dd.MM.yyyy hh:mm:ss:ffff"));
            dict.Add("Sec-WebSocket-Key: ", deviceId.ToString());
            dict.Add("Sec-WebSocket-Key1: ", ownId.ToString());

            // Key3 is written only when Key2 is, which is the order ParsePingPong assumes when it
            // looks for Key3 right after a non-empty Key2.
            if (!string.IsNullOrEmpty(eventMessage))
            {
                dict.Add($"Sec-WebSocket-Key2: ", eventMessage);
                if (!string.IsNullOrEmpty(message)) dict.Add($"Sec-WebSocket-Key3: ", message);
            }
            // Origin and Location must both be plain IP address text, or ParsePingPong rejects the
            // message.
            dict.Add("Origin: ", url);
            dict.Add($"Sec-WebSocket-Protocol: ", session);
            dict.Add($"Sec-WebSocket-Location: ", host);

            foreach (KeyValuePair<string, string> entry in dict)
            {
                myheaderstring += $"{entry.Key}{entry.Value}\r\n";
            }
            byte[] sendHeader = Encoding.UTF8.GetBytes(myheaderstring);

            return sendHeader;
        }
        /// <summary>
        /// Reads a CreatePing message back into a PingEventClass. Required fields that are missing
        /// or malformed return null, mostly with a log entry. The optional event and error rows
        /// only log when absent and move the positions of the rows after them.
        /// </summary>
        public static PingEventClass? ParsePingPong(Byte[] message)
        {
            PingEventClass resultData = new PingEventClass();
            string fullString = Encoding.UTF8.GetString(message);
            // The request line and Connection row may appear anywhere in the text; only their
            // presence is checked here.
            if (!string.IsNullOrEmpty(fullString) && fullString.Contains("GET / m4aremote HTTP / 1.1") && fullString.Contains("Connection: Upgrade"))
            {
                // Splitting on CRLF and skipping the request line and Connection row leaves
                // TimeStamp at index 0.
                var fullMessageAnswer = Encoding.UTF8.GetString(message).Split("\r\n");

                // exclude not used rows
                string[] fullArray = fullMessageAnswer.Skip(2).ToArray();

                // Trace with CreatePing: no event gives 8 rows, 9 elements, 7 after Skip(2); event
                // only gives 8; event and message give 9. Other counts return null without
                // logging.
                if (fullArray.Length >= 6 && fullArray.Length <= 9)
                {
                    // Counts how many of the optional Key2/Key3 rows were found non-empty. Origin,
                    // Protocol and Location are read at 3, 4 and 5 plus this value.
                    int shift = 0;
                    //TimeStamp: 20.02.2023 16:25:19:1728
                    if (fullArray[0].Contains("TimeStamp: "))
                    {
                        // The builders write DateTime.UtcNow as "dd.MM.yyyy hh:mm:ss:ffff" (HH reads their
                        // hours too). It is read as UTC and held as local time, as the callers compare
                        // it with DateTime.Now.
                        if (DateTime.TryParseExact(fullArray[0].Replace("TimeStamp: ", ""), "dd.MM.yyyy HH:mm:ss:ffff", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var time))
                        {
                            resultData.TimeStamp = time;
                        }
                        else
                        {
                            GlobalData.logger.LogError("ParsePingPong GetAnswer timestamp ex:", "can't parse");
                            return null;
                        }
                    }
                    else
                    {
                        GlobalData.logger.LogError("ParsePingPong GetAnswer timestamp ex:", "not found");
                        return null;
                    };

                    // Sec-WebSocket-Key: 0C92F7E9-D37E-486D-B9A8-CB9B2E135712
                    if (fullArray[1].Contains("Sec-WebSocket-Key: "))
                    {
                        // A GUID that parses but is all zeros is rejected like an unparsable one.
                        if (Guid.TryParse(fullArray[1].Replace("Sec-WebSocket-Key: ", ""), out var resellerId) && resellerId != Guid.Empty)
                        {
                            resultData.DeviceId = resellerId;
                        }
                        else
                        {
                            GlobalData.logger.LogError("ParsePingPong GetAnswer deviceid ex:", "can't parse");
                            return null;
                        }
                    }
                    else
                    {
                        GlobalData.logger.LogError("ParsePingPong GetAnswer device id ex:", "not found");
                        return null;
                    }

                    // Sec-WebSocket-Key1: 2D867205-ABBC-46C7-A91B-9520E37FA32E
                    if (fullArray[2].Contains("Sec-WebSocket-Key1: "))
                    {
                        // Same rule as the device id: it must parse and must not be Guid.Empty.
                        if (Guid.TryParse(fullArray[2].Replace("Sec-WebSocket-Key1: ", ""), out var ownid) && ownid != Guid.Empty)
                        {
                            resultData.OwnDeviceId = ownid;
                        }
                        else
                        {
                            GlobalData.logger.LogError("ParsePingPong GetAnswer hostid ex:", "can't parse");
                            return null;
                        }
                    }
                    else
                    {
                        GlobalData.logger.LogError("ParsePingPong GetAnswer hostidr ex:", "not found");
                        return null;
                    }

                    //Sec-WebSocket-Key2: event message
                    if (fullArray[3].Contains("Sec-WebSocket-Key2: "))
                    {
                        // Key2 carries the event message. An empty value is turned into null below
                        // and not counted in shift.
                        resultData.EventMessage = fullArray[3].Replace("Sec-WebSocket-Key2: ", "");

                        if (!string.IsNullOrEmpty(resultData.EventMessage))
                        {
                            // The event row is counted, so the next candidate row, index 4, is
                            // checked for Key3.
                            shift += 1;
                            //Sec-WebSocket-Key3: error message
                            if (fullArray[4].Contains("Sec-WebSocket-Key3: "))
                            {
                                // Key3 carries the error message and is only looked for after a
                                // non-empty event message.
                                resultData.ErrorMessage = fullArray[4].Replace("Sec-WebSocket-Key3: ", "");

                                if (!string.IsNullOrEmpty(resultData.ErrorMessage))
                                {
                                    shift += 1;
                                }
                                else
                                {
                                    // An empty Key3 value is kept as null and not counted, so
                                    // index 4 holds Key3 and Origin is looked for at index 4.
                                    resultData.ErrorMessage = null;
                                    GlobalData.logger.LogError("ParsePingPong GetAnswer eventmessage ex:", "null");
                                }
                            }
                            else
                            {
                                // No Key3 row: shift stays 1 and Origin is expected at index 4.
                                GlobalData.logger.LogError("ParsePingPong GetAnswer errormessage ex:", "not found");
                            }
                        }
                        else
                        {
                            resultData.EventMessage = null;
                            GlobalData.logger.LogError("ParsePingPong GetAnswer eventmessage ex:", "null");
                        }
                    }
                    else
                    {
                        // No Key2 row: shift stays 0 and index 3 is expected to be Origin.
                        GlobalData.logger.LogError("ParsePingPong GetAnswer eventmessage  ex:", "not found");
                    }

                    //Origin: ip address
                    if (fullArray[3 + shift].Contains("Origin: "))
                    {
                        // Origin is at 3+shift: with an event and an error message, shift is 2, so
                        // it is index 5. The value must parse as an IP address.
                        resultData.Host = fullArray[3 + shift].Replace("Origin: ", "");
                        if (!IPAddress.TryParse(resultData.Host, out var ipAdress))
                        {
                            GlobalData.logger.LogError("ParsePingPong GetAnswer host ex:", "can't parse");
                            return null;
                        }
                    }
                    else
                    {
                        GlobalData.logger.LogError("ParsePingPong GetAnswer host ex:", "not found");
                        return null;
                    }
                    //Sec-WebSocket-Protocol: remote
                    if (fullArray[4 + shift].Contains("Sec-WebSocket-Protocol: "))
                    {
                        // The Protocol row carries the session text; an empty value rejects the
                        // whole message.
                        resultData.Session = fullArray[4 + shift].Replace("Sec-WebSocket-Protocol: ", "");
                        if (resultData.Session == "")
                        {
                            GlobalData.logger.LogError("ParsePingPong GetAnswer session ex:", "null");
                            return null;
                        }
                    }
                    else
                    {
                        GlobalData.logger.LogError("ParsePingPong GetAnswer session ex:", "not found");
                        return null;
                    }
                    //Sec-WebSocket-Location: ip address
                    if (fullArray[5 + shift].Contains("Sec-WebSocket-Location: "))
                    {
                        // Location must also parse as an IP address. This is the only success
                        // return; a non-IP value returns null without a log entry.
                        resultData.Url = fullArray[5 + shift].Replace("Sec-WebSocket-Location: ", "");
                        if (IPAddress.TryParse(resultData.Url, out var ipAdress))
                        {
                            return resultData;
                        }
                        return null;
                    }
                    // Reached only when the row at 5+shift lacks the Location label.
                    GlobalData.logger.LogError("ParsePingPong GetAnswer session ex:", "not found");
                    return null;
                }
                // Reached when the element count falls outside 6 to 9.
                return null;
            }
            return null;
        }
        /// <summary>
        /// Pairs with GetAnswer. Location is appended after the loop without a trailing CRLF, so
        /// the text has 9 CRLF rows plus a final row: 10 elements after Split, 8 after Skip(2),
        /// which is exactly the count GetAnswer requires.
        /// </summary>
        public static Byte[]? CreateHandshakeAnswer(string url, string host, Guid deviceId, string answer)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            string myheaderstring = "";
            dict.Add($"GET / m4aremote HTTP / 1.1", "");
            dict.Add($"Connection: Upgrade", "");
            dict.Add("TimeStamp: ", DateTime.UtcNow.ToString("dd.MM.yyyy hh:mm:ss:ffff"));
            dict.Add("Sec-WebSocket-Key: ", deviceId.ToString());
            // Both ids come from GlobalData, and GetAnswer rejects any message whose Key2 and Key3
            // differ from its own GlobalData values, so both ends must hold the same pair.
            dict.Add("Sec-WebSocket-Key2: ", GlobalData.ResellerId.ToString());
            dict.Add("Sec-WebSocket-Key3: ", GlobalData.MandantId.ToString());

            // Carries the answer text; GetAnswer only requires it to be non-empty.
            dict.Add("Result: ", answer);
            dict.Add("Origin: ", url);
            dict.Add($"Sec-WebSocket-Protocol: ", "remote");

            foreach (KeyValuePair<string, string> entry in dict)
            {
                myheaderstring += $"{entry.Key}{entry.Value}\r\n";
            }
            // Written without CRLF, so no empty element follows it when the receiver splits.
            myheaderstring += "Sec-WebSocket-Location: " + host;
            return Encoding.UTF8.GetBytes(myheaderstring);
        }
        /// <summary>
        /// Reads a CreateHandshakeAnswer message into a HandshakeAnswer. Every field is checked in
        /// turn, and the first failure logs and returns null.
        /// </summary>
        public static HandshakeAnswer? GetAnswer(Byte[] message)
        {
            HandshakeAnswer resultData = new HandshakeAnswer();
            string fullString = Encoding.UTF8.GetString(message);
            if (!(string.IsNullOrEmpty(fullString)) && fullString.Contains("GET / m4aremote HTTP / 1.1")
                && fullString.Contains("Connection: Upgrade"))
            {
                var fullMessageAnswer = Encoding.UTF8.GetString(message).Split("\r\n");

                //eclude not used rows
                string[] fullArray = fullMessageAnswer.Skip(2).ToArray();

                // After Skip(2): 0 TimeStamp, 1 Key, 2 Key2, 3 Key3, 4 Result, 5 Origin, 6
                // Protocol, 7 Location. A sender that ended Location with CRLF would produce 9
                // elements and be rejected here.
                if (fullArray.Length == 8)
                {
                    //TimeStamp: 20.02.2023 16:25:19:1728
                    if (fullArray[0].Contains("TimeStamp: "))
                    {
                        // The timestamp text on the wire is only checked for presence; the stored
                        // value is the local receipt time.
                        resultData.TimeStamp = DateTime.Now;
                    }
                    else
                    {
                        GlobalData.logger.LogError("HandshakeAnswer GetAnswer timestamp ex:not found"); return null;
                    }
                    // Sec-WebSocket-Key: device id
                    if (fullArray[1].Contains("Sec-WebSocket-Key: "))
                    {
                        // The device id must parse and must not be Guid.Empty.
                        if (Guid.TryParse(fullArray[1].Replace("Sec-WebSocket-Key: ", ""), out var resellerId) && resellerId != Guid.Empty)
                        {
                            resultData.DeviceId = resellerId;
                        }
                        else
                        {
                            GlobalData.logger.LogError("HandshakeAnswer GetAnswer deviceid ex:can't parse");
                            return null;
                        }
                    }
                    else
                    {
                        GlobalData.logger.LogError("HandshakeAnswer GetAnswer device id ex:not found");
                        return null;
                    }
                    // Sec-WebSocket-Key2: reseller id
                    if (fullArray[2].Contains("Sec-WebSocket-Key2: "))
                    {
                        // Rejects an unparsable, empty or foreign reseller id. The log shows the
                        // parsed value, which is Guid.Empty when parsing failed.
                        if (!Guid.TryParse(fullArray[2].Replace("Sec-WebSocket-Key2: ", ""), out var resellerId) || resellerId == Guid.Empty || resellerId != GlobalData.ResellerId)
                        {
                            GlobalData.logger.LogError("HandshakeAnswer GetAnswer resseler id ex:" + resellerId.ToString());
                            return null;
                        }
                    }
                    else
                    {
                        GlobalData.logger.LogError("HandshakeAnswer GetAnswer resseler id ex:not found");
                        return null;
                    }
                    // Sec-WebSocket-Key3: Mandant id
                    if (fullArray[3].Contains("Sec-WebSocket-Key3: "))
                    {
                        // The mandant id must likewise match GlobalData.MandantId exactly.
                        if (!Guid.TryParse(fullArray[3].Replace("Sec-WebSocket-Key3: ", ""), out var mandantId) || mandantId == Guid.Empty || mandantId != GlobalData.MandantId)
                        {
                            GlobalData.logger.LogError("HandshakeAnswer GetAnswer mandant id ex:" + mandantId.ToString());
                            return null;
                        }
                    }
                    else
                    {
                        GlobalData.logger.LogError("HandshakeAnswer GetAnswer mandant id ex:not found");
                        return null;
                    }

                    //  Result: 0,True,Exeption
                    if (fullArray[4].Contains("Result: "))
                    {
                        // Stored as sent, after the label; only emptiness is checked.
                        resultData.AnswerMessage = fullArray[4].Replace("Result: ", "");

                        if (string.IsNullOrEmpty(resultData.AnswerMessage))
                        {
                            GlobalData.logger.LogError("HandshakeAnswer GetAnswer answer ex:", "can't parse");
                            return null;
                        }
                    }
                    else
                    {
                        GlobalData.logger.LogError("HandshakeAnswer GetAnswer answer ex:", "not found");
                        return null;
                    }
                    //Origin: 192.168.1.1
                    if (fullArray[5].Contains("Origin: "))
                    {
                        resultData.Host = fullArray[5].Replace("Origin: ", "");
                        if (!IPAddress.TryParse(resultData.Host, out var ipAdress))
                        {
                            GlobalData.logger.LogError("HandshakeAnswer GetAnswer host ex:", "can't parse");
                            return null;
                        }
                    }
                    else
                    {
                        GlobalData.logger.LogError("HandshakeAnswer GetAnswer host ex:", "not found");
                        return null;
                    }
                    // Sec-WebSocket-Location: 192.255.255.255
                    if (fullArray[7].Contains("Sec-WebSocket-Location: "))
                    {
                        // Index 6, the Protocol row, is not read. Location at index 7 must parse
                        // as an IP address for the answer to be returned.
                        resultData.Url = fullArray[7].Replace("Sec-WebSocket-Location: ", "");
                        if (!IPAddress.TryParse(resultData.Url, out var hostIP))
                        {
                            GlobalData.logger.LogError("HandshakeAnswer GetAnswer url ex:", "can't parse");
                            return null;
                        }
                        return resultData;
                    }
                    GlobalData.logger.LogError("HandshakeAnswer GetAnswer url ex:", "not found");
                    return null;
                }
                else
                {
                    // Any element count other than 8 lands here and returns null.
                    GlobalData.logger.LogError("HandshakeAnswer GetAnswer:", "another length");
                }
                return null;
            }
            // Also reached when the decoded text is empty.
            GlobalData.logger.LogError("HandshakeAnswer GetAnswer   ex:", "header not found");
            return null;
        }
        /// <summary>
        /// Writes the request line, Connection, TimeStamp, Key=deviceId, Key1=ownId, Key2=key,
        /// Origin=url, Protocol "remote" and Location=host. This layout is one ParsePingPong
        /// accepts, with key read as the event message.
        /// </summary>
        public static Byte[]? CreateHandshake(string url, string host, Guid deviceId, string method, Guid ownId, string key)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            string myheaderstring = "";
            dict.Add($"GET / m4aremote HTTP / 1.1", "");
            dict.Add($"Connection: Upgrade", "");
            dict.Add("TimeStamp: ", DateTime.UtcNow.ToString("dd.MM.yyyy hh:mm:ss:ffff"));
            dict.Add("Sec-WebSocket-Key: ", deviceId.ToString());
            dict.Add("Sec-WebSocket-Key1: ", ownId.ToString());
            dict.Add("Sec-WebSocket-Key2: ", key);
            dict.Add("Origin: ", url);
            dict.Add($"Sec-WebSocket-Protocol: ", "remote");
            dict.Add($"Sec-WebSocket-Location: ", host);

            foreach (KeyValuePair<string, string> entry in dict)
            {
                myheaderstring += $"{entry.Key}{entry.Value}\r\n";
            }
            byte[] sendHeader = Encoding.UTF8.GetBytes(myheaderstring);
            return sendHeader;
        }
        public static Byte[]? CreateHandshake(string origin, string host, string method, Guid ownId, string key)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            string myheaderstring = "";
            dict.Add($"GET / m4aremote HTTP / 1.1", "");
            dict.Add($"Connection: Upgrade", "");
            dict.Add("TimeStamp: ", DateTime.UtcNow.ToString("dd.MM.yyyy hh:mm:ss:ffff"));
            dict.Add("Sec-WebSocket-Key: ", ownId.ToString());
            dict.Add("Sec-WebSocket-Key1: ", key);
            // This label has no ": " suffix, so the row is the label immediately followed by the
            // GUID. GetRequest looks for this exact spelling and strips it before parsing.
            dict.Add("Sec-Websocket-key2", GlobalData.ResellerId.ToString());
            dict.Add("Origin: ", $"ws://{origin}/");
            dict.Add($"Sec-WebSocket-Protocol: ", method);
            dict.Add($"Sec-WebSocket-Location: ", host);

            foreach (KeyValuePair<string, string> entry in dict)
            {
                myheaderstring += $"{entry.Key}{entry.Value}\r\n";
            }
            byte[] sendHeader = Encoding.UTF8.GetBytes(myheaderstring);
            return sendHeader;
        }

        /// <summary>
        /// Takes already decoded text and reads the second CreateHandshake layout into a
        /// HandShakeRequest. Several rejections return null without logging.
        /// </summary>
        public static HandShakeRequest? GetRequest(string? messAnswer)
        {
            HandShakeRequest resultData = new HandShakeRequest();

            if (!string.IsNullOrEmpty(messAnswer) && messAnswer.Contains("GET / m4aremote HTTP / 1.1") && messAnswer.Contains("Connection: Upgrade"))
            {
                var fullMessageAnswer = messAnswer.Split("\r\n");

                //eclude not used rows
                string[] fullArray = fullMessageAnswer.Skip(2).ToArray();

                // The sender's 9 CRLF rows give 10 elements, 8 after Skip(2); 7 is also accepted.
                // Both counts leave indices 0 to 6 in range.
                if (fullArray.Length == 7 || fullArray.Length == 8)
                {
                    //TimeStamp: 21.02.2023 17:26:33:2924
                    if (fullArray[0].Contains("TimeStamp: "))
                    {
                        // As in GetAnswer, the wire timestamp is only checked for presence and the
                        // receipt time is stored.
                        resultData.DateStamp = DateTime.Now;
                    }
                    else
                    {
                        GlobalData.logger.LogError("HandshakeAnswer GetRequest timestamp ex:", "not found");
                        return null;
                    }
                    // Sec-WebSocket-Key: 21242243-F530-4952-9D36-FC4E16CF81**
                    if (fullArray[1].Contains("Sec-WebSocket-Key: ") && Guid.TryParse(fullArray[1].Replace("Sec-WebSocket-Key: ", ""), out var uint32))
                    {
                        // Any parsable GUID is accepted here, including Guid.Empty.
                        resultData.HostId = uint32;
                    }
                    else
                    {
                        return null;
                    }
                    //Sec-WebSocket-Key1:fe825c3d-4751-4453-9c35-397c47447d79
                    if (fullArray[2].Contains("Sec-WebSocket-Key1: "))
                    {
                        // Stored as raw text with no format check and may be empty.
                        resultData.Key = fullArray[2].Replace("Sec-WebSocket-Key1: ", "");
                    }
                    else
                    {
                        return null;
                    }
                    // Sec-WebSocket-Key2: de09d9e7-b43b-437e-94fd-63cb127cb0bf or empty
                    if (fullArray[3].Contains("Sec-Websocket-key2"))
                    {
                        // The label is matched without ": ", so the remaining text is the GUID
                        // itself. It must not be Guid.Empty.
                        if (Guid.TryParse(fullArray[3].Replace("Sec-Websocket-key2", ""), out var uintId) && uintId != Guid.Empty)
                        {
                            resultData.RessellerId = uintId;
                        }
                        else
                        {
                            GlobalData.logger.LogError("HandshakeAnswer GetRequest host deviceid ex:", "not found");
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                    //Origin: ws://192.168.1.1/
                    if (fullArray[4].Contains("Origin: ws://"))
                    {
                        resultData.Host = fullArray[4].Replace("Origin: ws://", "").Replace("/", "");
                        if (!IPAddress.TryParse(resultData.Host, out var hostIP))
                        {
                            GlobalData.logger.LogError("HandshakeAnswer GetRequest host ex:", "can't parse");
                            return null;
                        }
                    }
                    else
                    {
                        GlobalData.logger.LogError("HandshakeAnswer GetRequest host ex:", "not found");
                        return null;
                    }
                    // Sec-WebSocket-Protocol: remote
                    if (fullArray[5].Contains("Sec-WebSocket-Protocol: "))
                    {
                        // Any text after the label is accepted as the method.
                        resultData.Method = fullArray[5].Replace("Sec-WebSocket-Protocol: ", "");
                    }
                    else
                    {
                        return null;
                    }
                    // Sec-WebSocket-Location: 192.168.1.1
                    if (fullArray[6].Contains("Sec-WebSocket-Location: "))
                    {
                        // Location must parse as an IP address. This is the only path that returns
                        // a request.
                        resultData.Url = fullArray[6].Replace("Sec-WebSocket-Location: ", "");
                        if (!IPAddress.TryParse(resultData.Url, out var hostIP))
                        {
                            GlobalData.logger.LogError("HandshakeAnswer GetRequest url ex:", "can't parse");
                            return null;
                        }
                        return resultData;
                    }
                    GlobalData.logger.LogError("HandshakeAnswer GetRequest url ex:", "not found");
                    return null;
                }
                else
                {
                    return null;
                }
            }
            return null;
        }
        /// <summary>
        /// Unlike the other parsers it throws instead of returning null: "no data" when the request
        /// line is missing, or one exception listing every failed check.
        /// </summary>
        public static WebsocketWebResponse IsResponse(byte[] responseBytes)
        {
            WebsocketWebResponse result = new WebsocketWebResponse();
            string frames = Encoding.UTF8.GetString(responseBytes);

            if (frames.Contains("GET / m4aremote HTTP / 1.1"))
            {
                // After the request line is removed, the text is split on single spaces only, so
                // CR and LF stay inside the tokens on either side of a line break.
                string[] ar = frames.Replace("GET / m4aremote HTTP / 1.1\r\n", "")
                   .Split(" ");
                // Tokens are read in pairs: an even-index token equal to one of the four labels
                // takes the following token as its value, and other pairs are ignored.
                for (int i = 0; i < ar.Length; i = i + 2)
                {
                    switch (ar[i])
                    {
                        case "Host:":
                            {
                                result.HostUrl = ar[i + 1];
                                break;
                            }
                        case "Origin:":
                            {
                                result.Url = ar[i + 1];
                                break;
                            }
                        case "Sec-WebSocket-Key:":
                            {
                                result.HostKey = ar[i + 1];
                                break;
                            }
                        case "Sec-WebSocket-Key1:":
                            {
                                // Guid.Parse throws FormatException on a malformed value, which
                                // escapes before the checks below run.
                                result.GatewayId = Guid.Parse(ar[i + 1]);
                                break;
                            }
                        default:
                            break;
                    }
                }
                string result_response = "";

                // The host must parse as an IPv4 address. An IPv6 value adds a message naming its
                // family, e.g. "host address InterNetworkV6;", and a missing or unparsable one
                // adds "host address null;".
                if (!string.IsNullOrEmpty(result.HostUrl) && IPAddress.TryParse(result.HostUrl, out var hostAddress))
                {
                    if (hostAddress.AddressFamily != AddressFamily.InterNetwork)
                    {
                        result_response += "host address " + hostAddress.AddressFamily.ToString() + ";";
                    }
                }
                else
                {
                    result_response += "host address null;";
                }
                // The same IPv4 rule applies to the Origin value.
                if (!string.IsNullOrEmpty(result.Url) && IPAddress.TryParse(result.Url, out var remoteAddress))
                {
                    if (remoteAddress.AddressFamily != AddressFamily.InterNetwork)
                    {
                        result_response += "remote  address " + remoteAddress.AddressFamily.ToString() + ";";
                    }
                }
                else
                {
                    result_response += "remote  address null;";
                }
                if (string.IsNullOrEmpty(result.HostKey))
                {
                    result_response += "host key null;";
                }
                // GatewayId stays Guid.Empty when no Key1 pair was found, and that is reported as
                // missing.
                if (result.GatewayId == Guid.Empty)
                {
                    result_response += "host id null;";
                }
                if (result_response != "")
                {
                    // Every collected problem is reported together in one exception message.
                    throw new Exception(result_response);
                }
                return result;
            }
            throw new Exception("no data");
        }
        public static Byte[]? CreateRemoteOffer(CreateOfflineRoom room, string host, string url)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            string myheaderstring = "";

            dict.Add($"GET / m4aremote HTTP / 1.1", "");
            dict.Add($"Connection: Upgrade", "");
            dict.Add("TimeStamp: ", DateTime.UtcNow.ToString("dd.MM.yyyy hh:mm:ss:ffff"));
            dict.Add("Sec-WebSocket-Key: ", room.DeviceId.ToString());
            dict.Add("Sec-WebSocket-Key1: ", room.TaskId.ToString());
            // Session is written through ToString, i.e. the enum member name, which Enum.TryParse
            // on the receiving side reads back.
            dict.Add("Sec-WebSocket-Key2: ", room.Session.ToString());
            dict.Add("Sec-WebSocket-Key3: ", room.Key);

            dict.Add("Origin: ", $"ws://{host}/");
            dict.Add($"Sec-WebSocket-Protocol: ", "remote");
            dict.Add($"Sec-WebSocket-Location: ", url);

            foreach (KeyValuePair<string, string> entry in dict)
            {
                myheaderstring += $"{entry.Key}{entry.Value}\r\n";
            }
            byte[] sendHeader = Encoding.UTF8.GetBytes(myheaderstring);
            return sendHeader;
        }
        /// <summary>
        /// Returns null when the text cannot be decoded, is empty or does not split into exactly 11
        /// elements. Bad fields are collected and thrown as one exception.
        /// </summary>
        public static CreateOfflineRoom? GetRemoteOffer(byte[] message)
        {
            string answer = null;
            try
            {
                // A decoding failure is swallowed, leaving answer null so the method returns null.
                answer = Encoding.UTF8.GetString(message);
            }
            catch (Exception) { }
            if (!string.IsNullOrEmpty(answer))
            {
                var fullMessage = answer.Split("\r\n");
                // The message is expected as ten CRLF-terminated rows, eleven elements with the
                // empty one after the last CRLF. Skip(3) then drops the request line, Connection
                // and TimeStamp, so index 0 is Sec-WebSocket-Key.
                if (fullMessage.Length == 11)
                {
                    CreateOfflineRoom result = new CreateOfflineRoom();
                    // Collects one message per failed field; any content makes the method throw
                    // instead of returning.
                    string result_response = "";
                    // exclude not used rows

                    fullMessage = fullMessage.Skip(3)
                        .ToArray();

                    if (fullMessage[0].Contains("Sec-WebSocket-Key: "))
                    {
                        // The device id must parse and must not be Guid.Empty.
                        if (Guid.TryParse(fullMessage[0].Replace("Sec-WebSocket-Key: ", ""), out var deviceId) && deviceId != Guid.Empty)
                        {
                            result.DeviceId = deviceId;
                        }
                        else
                        {
                            result_response += "device id empty";
                        }
                    }
                    else
                    {
                        result_response += "device id not exist";
                    }

                    if (fullMessage[1].Contains("Sec-WebSocket-Key1: "))
                    {
                        var ticketId = fullMessage[1].Replace("Sec-WebSocket-Key1: ", "");
                        // The task id must be non-empty, parse as a GUID and not be Guid.Empty.
                        if (!string.IsNullOrEmpty(ticketId) && Guid.TryParse(ticketId, out var taskId) && taskId != Guid.Empty)
                        {
                            result.TaskId = taskId;
                        }
                        else
                        {
                            result_response += "task id empty";
                        }
                    }
                    else
                    {
                        result_response += "ticket id not exist";
                    }

                    if (fullMessage[2].Contains("Sec-WebSocket-Key2: "))
                    {
                        var session = fullMessage[2].Replace("Sec-WebSocket-Key2: ", "");
                        // This TryParse overload is case-sensitive. It accepts the member name
                        // written by CreateRemoteOffer and also numeric text.
                        if (!string.IsNullOrEmpty(session) && System.Enum.TryParse(session, out welreTix.netcore.Data.RemoteObjects.RemoteEnums.SessionsEnum selectedMode))
                        {
                            result.Session = selectedMode;
                        }
                        else
                        {
                            result_response += "session id empty";
                        }
                    }
                    else
                    {
                        result_response += "session id not exist";
                    }


                    if (fullMessage[3].Contains("Sec-WebSocket-Key3: "))
                    {
                        // Any non-empty key text is accepted.
                        result.Key = fullMessage[3].Replace("Sec-WebSocket-Key3: ", "");
                        if (string.IsNullOrEmpty(result.Key))
                        {
                            result_response += "key not exist";
                        }
                    }
                    else
                    {
                        result_response += "key not exist";
                    }

                    // Messages are joined without separators, e.g. "device id emptykey not exist".
                    // Origin, Protocol and Location are never checked.
                    if (result_response != "")
                    {
                        throw new Exception(result_response);
                    }

                    return result;
                }
            }
            return null;
        }
        #region handshake

        public static Byte[]? CreateAuthQuestion(StandartKey key)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            string myheaderstring = "";

            dict.Add($"GET / m4aremote HTTP / 1.1", "");
            dict.Add($"Connection: Upgrade", "");
            dict.Add("TimeStamp: ", DateTime.UtcNow.ToString("dd.MM.yyyy hh:mm:ss:ffff"));
            dict.Add("Sec-WebSocket-Key: ", key.Key);
            // A bool interpolates as "True" or "False", which bool.TryParse reads back
            // case-insensitively.
            dict.Add("Sec-WebSocket-Key1: ", $"{key.CanConnectCommand}");
            // The Key2 row is written whenever OtherIpAddress is non-null, whatever
            // CanConnectCommand holds.
            if (key.OtherIpAddress != null)
            {
                dict.Add("Sec-WebSocket-Key2: ", key.OtherIpAddress);
            }
            dict.Add("Origin: ", $"ws://{key.Host}/");
            dict.Add($"Sec-WebSocket-Protocol: ", "remote");
            dict.Add($"Sec-WebSocket-Location: ", key.Url);

            foreach (KeyValuePair<string, string> entry in dict)
            {
                myheaderstring += $"{entry.Key}{entry.Value}\r\n";
            }
            byte[] sendHeader = Encoding.UTF8.GetBytes(myheaderstring);
            return sendHeader;
        }
        /// <summary>
        /// Returns null when decoding throws, the text is empty or it splits into 8 elements or
        /// fewer. Otherwise it fills a StandartKey or throws one exception listing the failed
        /// checks.
        /// </summary>
        public static StandartKey? GetAuthQuestion(byte[] message)
        {
            string answer = null;
            try
            {
                answer = Encoding.UTF8.GetString(message);
                // Writes the whole decoded message to the debug log.
                GlobalData.logger.LogDebug(answer);
            }
            catch (Exception)
            {
                return null;
            }
            if (!string.IsNullOrEmpty(answer))
            {
                //User-Agent: curl/7.77.0
                //Host: 127.0.0.1:9999
                //Accept: */*
                //Sec-WebSocket-Key: 21FA1071-50AB-4FB6-B443-745F7E307D22
                //Sec-WebSocket-Key1: false
                //Sec-WebSocket-Key2: 203.0.113.20
                //Origin: ws://203.0.113.10/
                //Sec-WebSocket-Protocol: remote
                //Sec-WebSocket-Location: 203.0.113.10

                int shift = 0;
                var fullMessage = answer.Split("\r\n");
                // A CreateAuthQuestion message gives 10 elements with the Key2 row and 9 without
                // it. Skip(3) then puts Sec-WebSocket-Key at index 0.
                if (fullMessage.Length > 8)
                {
                    StandartKey result = new StandartKey();
                    string result_response = "";
                    // exclude not used rows
                    fullMessage = fullMessage.Skip(3).ToArray();

                    // When the Key row is absent, nothing is added to result_response; only an
                    // empty value is reported.
                    if (fullMessage[0].Contains("Sec-WebSocket-Key: "))
                    {
                        result.Key = fullMessage[0].Replace("Sec-WebSocket-Key: ", "");
                        if (string.IsNullOrEmpty(result.Key))
                        {
                            result_response += "Key not found";
                        }
                    }
                    //Sec-WebSocket-Key1: can_connect
                    if (fullMessage[1].Contains("Sec-WebSocket-Key1: "))
                    {
                        // When the value is false or unparsable, CanConnectCommand keeps its
                        // default and shift stays 0, so index 2 is expected to be Origin.
                        if (bool.TryParse(fullMessage[1].Replace("Sec-WebSocket-Key1: ", ""), out var canConnect))
                        {
                            if (canConnect)
                            {
                                result.CanConnectCommand = true;
                                //Sec-WebSocket-Key2: 127.0.0.1
                                if (fullMessage[2].Contains("Sec-WebSocket-Key2: "))
                                {
                                    // shift moves only when canConnect is true and the Key2 row is
                                    // there. Origin is then read at index 3 and Location at index
                                    // 5.
                                    shift++;
                                    result.OtherIpAddress = fullMessage[2].Replace("Sec-WebSocket-Key2: ", "");
                                    // An empty address is accepted without error; a non-empty one
                                    // must be IPv4.
                                    if (result.OtherIpAddress != "")
                                    {
                                        if (!IPAddress.TryParse(result.OtherIpAddress, out var ip) || ip.AddressFamily != AddressFamily.InterNetwork)
                                        {
                                            result_response += " ip empty";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // This message is added when the Key1 row is missing.
                        result_response += "Key not found";
                    }

                    //Origin: ws://127.0.0.1/
                    if (fullMessage[2 + shift].Contains("Origin: ws://"))
                    {
                        result.Url = fullMessage[2 + shift].Replace("Origin: ws://", "").Replace("/", "");
                        if (!IPAddress.TryParse(result.Url, out var ip) || ip.AddressFamily != AddressFamily.InterNetwork)
                        {
                            result_response += " url empty";
                        }
                    }
                    else
                    {
                        result_response += " url null";
                    }
                    //Sec-WebSocket-Location: 127.0.0.1
                    if (fullMessage[4 + shift].Contains("Sec-WebSocket-Location: "))
                    {
                        // The Protocol row at 3+shift is skipped. Location goes into Host and must
                        // be IPv4; it is the value CreateAuthQuestion took from Url.
                        result.Host = fullMessage[4 + shift].Replace("Sec-WebSocket-Location: ", "");
                        if (!IPAddress.TryParse(result.Host, out var ip) || ip.AddressFamily != AddressFamily.InterNetwork)
                        {
                            result_response += " host empty";
                        }
                    }
                    else
                    {
                        result_response += " host null";
                    }
                    if (result_response != "")
                    {
                        throw new Exception(result_response);
                    }

                    return result;
                }
            }
            return null;
        }

        #endregion

        #region methods

        /// <summary>
        /// Returns the frame header followed by the payload itself. The length field uses the three
        /// sizes of the WebSocket base framing, and no mask bit or mask key is written.
        /// </summary>
        public static byte[]? CreateHeader(byte[] payload, FrameType frameType)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Adding 128 sets the high bit of the first byte, which is the FIN flag in
                // WebSocket framing, over the frame type's numeric value.
                memoryStream.WriteByte((byte)((byte)frameType + 128));
                // Payloads longer than 65535 bytes get marker 127 followed by an 8-byte big-endian
                // length.
                if (payload.Length > ushort.MaxValue)
                {
                    memoryStream.WriteByte(127);
                    var lenghtBytes = payload.Length.ToBigEndianBytes<ulong>();
                    memoryStream.Write(lenghtBytes, 0, lenghtBytes.Length);
                }
                else if (payload.Length > 125)
                {
                    // Lengths from 126 to 65535 get marker 126 and a 2-byte big-endian length. A
                    // 300-byte payload gives 126, then 1 and 44 (300 = 256 + 44), then the 300
                    // bytes.
                    memoryStream.WriteByte(126);
                    var lenghtBytes = payload.Length.ToBigEndianBytes<ushort>();
                    memoryStream.Write(lenghtBytes, 0, lenghtBytes.Length);
                }
                else
                {
                    // Lengths up to 125 fit directly in the second byte.
                    memoryStream.WriteByte((byte)payload.Length);
                }

                memoryStream.Write(payload, 0, payload.Length);
                return memoryStream.ToArray();
            }
        }


        /// <summary>
        /// Converts an int to the byte width of T, with the most significant byte first. Only
        /// ushort, ulong and int are supported; any other T throws InvalidCastException.
        /// </summary>
        public static byte[] ToBigEndianBytes<T>(this int source)
        {
            byte[] result;

            var t = typeof(T);

            // The int is cast down to ushort or widened to ulong before conversion, so the result
            // is 2, 8 or 4 bytes long.
            if (t == typeof(ushort))
                result = BitConverter.GetBytes((ushort)source);

            else if (t == typeof(ulong))
                result = BitConverter.GetBytes((ulong)source);

            else if (t == typeof(int))
                result = BitConverter.GetBytes(source);

            else
                throw new InvalidCastException("Cannot be cast to T");

            // BitConverter uses machine byte order, so on little-endian hosts the array is
            // reversed. 300 as ushort is [44, 1] before the reverse and [1, 44] after it.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(result);

            return result;
        }

        #endregion

        #region handshake

        /// <summary>
        /// Turns a raw HTTP upgrade request into the text of a 101 Switching Protocols response.
        /// Returns null when the request does not match _regex or carries no Sec-WebSocket-Key
        /// header.
        /// </summary>
        public static string? CreateMSHandshake(string request)
        {
            string[] tokens = GetTokens(request);
            if (tokens != null && !string.IsNullOrEmpty(tokens[0]))
            {
                return CreateResponse(tokens);
            }
            return null;
        }

        /// <summary>
        /// Expects tokens[0] to hold the client key and tokens[1] the optional protocol. The
        /// response ends with the blank line that closes the header block.
        /// </summary>
        private static string CreateResponse(string[] reqTokens)
        {
            var sb = new StringBuilder();
            sb.Append("HTTP/1.1 101 Switching Protocols\r\n");
            sb.Append("Upgrade: websocket\r\n");
            sb.Append("Connection: Upgrade\r\n");
            // The requested protocol text is echoed back only when the request had a
            // Sec-WebSocket-Protocol header.
            if (reqTokens[1] != null)
                sb.AppendFormat("Sec-WebSocket-Protocol: {0}\r\n", reqTokens[1]);
            sb.AppendFormat("Sec-WebSocket-Accept: {0}\r\n", CreateResponseKey(reqTokens[0]));
            sb.Append("\r\n");
            return sb.ToString();
        }

        private static string CreateResponseKey(string requestKey)
        {
            // Appends the fixed GUID that RFC 6455 defines for computing the accept value.
            var combined = requestKey + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
            var mySHA1 = System.Security.Cryptography.SHA1.Create();
            // The 20-byte SHA-1 digest of the ASCII bytes becomes a 28-character Base64 string,
            // the Sec-WebSocket-Accept value.
            return Convert.ToBase64String(mySHA1.ComputeHash(Encoding.ASCII.GetBytes(combined)));
        }

        /// <summary>
        /// Returns null when the request does not match. Otherwise it returns a two-slot array
        /// holding the key and the protocol, either of which may be null.
        /// </summary>
        private static string[] GetTokens(string request)
        {
            var tokens = new string[2];
            var match = _regex.Match(request);
            var grp = match.Groups;
            if (match.Success)
            {
                // Each repetition of the header group adds one capture to both lists, so index i
                // of the names pairs with index i of the values.
                var fieldNames = match.Groups["field_name"].Captures;
                var fieldValues = match.Groups["field_value"].Captures;
                for (var i = 0; i < fieldNames.Count; i++)
                {
                    // The key header name must match exactly, case included, while the protocol
                    // only needs to be contained in the name. A later matching header overwrites
                    // an earlier one.
                    if (fieldNames[i].ToString() == "Sec-WebSocket-Key")
                        tokens[0] = fieldValues[i].ToString();
                    else if (fieldNames[i].ToString().Contains("Sec-WebSocket-Protocol"))
                        tokens[1] = fieldValues[i].ToString();
                }
                return tokens;
            }
            return null;
        }
        #endregion
    }
}
