/*
 * Builds and reads the plain-text header blocks of a handshake for a remote stream connection.
 * Each builder adds a request line and "name: value" lines to a case-insensitive dictionary, joins
 * every entry as key plus value plus \r\n, and returns the UTF-8 bytes. The two parsers decode
 * such bytes, split them into lines and read each field at a fixed position after skipping the
 * leading lines, so the order in which a builder adds lines decides what a parser finds. GetAnswer
 * logs and returns null at the first failed check, comparing ids against GlobalData.ResellerId and
 * MandantId. GetAuthQuestion instead collects all problems and throws one exception.
 */
using welreTix.client.Models.RemoteModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace welreTix.client.Helper.RemoteStreamHelper
{
    public static class AuthHeader
    {
        static Guid _deviceId;
        /// <summary>
        /// Keys already carry the header name with its trailing ": ", and values are appended
        /// directly, so each entry becomes one line; the request line has an empty value and is
        /// written as it stands. url fills both Host and Sec-WebSocket-Location, host fills Origin.
        /// Dictionary.Add throws on a repeated key, and because the comparer ignores case, keys
        /// that differ only in case also collide.
        /// </summary>
        public static byte[] Create(string url, string host, string hash, Guid deviceId, Guid taskId, string session, string framesession)
        {
            var headers = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            var header = "";

            headers.Add("GET / m4aremote HTTP / 1.1", "");
            headers.Add("Host: ", url);
            headers.Add("Connection: Upgrade", "");
            // Every builder stamps the current UTC time, but GetAnswer only checks that a
            // TimeStamp line exists and records its own local DateTime.Now.
            headers.Add("TimeStamp: ", DateTime.UtcNow.ToString("dd.MM.yyyy hh:mm:ss:ffff"));

            headers.Add("Sec-WebSocket-Key: ", deviceId.ToString());
            headers.Add("Sec-WebSocket-Key1: ", taskId.ToString());
            headers.Add("Sec-WebSocket-Key2: ", session);
            headers.Add("Sec-WebSocket-Key3: ", hash);


            headers.Add("Origin: ", host);
            headers.Add("Sec-WebSocket-Protocol: ", framesession);
            headers.Add("Sec-WebSocket-Location: ", url);

            // Every line, the last included, ends with \r\n and no blank line follows, so
            // splitting the result on line breaks yields one empty trailing element.
            foreach (var keyVal in headers)
            {
                header += keyVal.Key + keyVal.Value + "\r\n";
            }
            return Encoding.UTF8.GetBytes(header);
        }


        /// <summary>
        /// Uses the same layout as Create but without a Host line, with ownId in Key1 and session
        /// as the protocol. Key2 and Key3 are nested: message is written only when eventMessage is
        /// non-empty, so a message given alone is dropped.
        /// </summary>
        public static byte[] CreatePing(string url, string host, Guid deviceId, Guid ownId, string session, string eventMessage = null, string message = null)
        {
            var headers = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            var header = "";

            headers.Add("GET / m4aremote HTTP / 1.1", "");
            headers.Add("Connection: Upgrade", "");
            headers.Add("TimeStamp: ", DateTime.UtcNow.ToString("dd.MM.yyyy hh:mm:ss:ffff"));

            headers.Add("Sec-WebSocket-Key: ", deviceId.ToString());
            headers.Add("Sec-WebSocket-Key1: ", ownId.ToString());

            if (!string.IsNullOrEmpty(eventMessage))
            {
                headers.Add("Sec-WebSocket-Key2: ", eventMessage);
                if (!string.IsNullOrEmpty(message))
                {
                    headers.Add("Sec-WebSocket-Key3: ", message);
                }
            }

            // Here url goes to Origin and host to Location, the reverse of Create.
            headers.Add("Origin: ", url);
            headers.Add("Sec-WebSocket-Protocol: ", session);
            headers.Add("Sec-WebSocket-Location: ", host);

            foreach (var keyVal in headers)
            {
                header += keyVal.Key + keyVal.Value + "\r\n";
            }
            return Encoding.UTF8.GetBytes(header);
        }

        /// <summary>
        /// Builds a reply that carries the answer in a Result line with the fixed protocol
        /// "remote". It writes no Key2 or Key3 lines, which GetAnswer reads at fixed positions
        /// before Result.
        /// </summary>
        public static byte[] CreateHandshakeAnswer(string url, string host, Guid deviceId, string answer)
        {
            var headers = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            var header = "";
            headers.Add("GET / m4aremote HTTP / 1.1", "");
            headers.Add("Connection: Upgrade", "");
            headers.Add("TimeStamp: ", DateTime.UtcNow.ToString("dd.MM.yyyy hh:mm:ss:ffff"));

            headers.Add("Sec-WebSocket-Key: ", deviceId.ToString());
            headers.Add("Result: ", answer);

            headers.Add("Origin: ", url);
            headers.Add("Sec-WebSocket-Protocol: ", "remote");
            headers.Add("Sec-WebSocket-Location: ", host);

            foreach (var keyVal in headers)
            {
                header += keyVal.Key + keyVal.Value + "\r\n";
            }
            return Encoding.UTF8.GetBytes(header);
        }
    
        /// <summary>
        /// Splits at each line break, so every header line is one element. For example,
        /// "a\r\nb" becomes "a", "b".
        /// </summary>
        private static string[] GetStrings(string data)
        {
            // \r\n is tried before the single characters, so a CRLF pair counts as one break
            // instead of leaving an empty element between \r and \n.
            var delimiters = new Regex("(?:\r\n|\r|\n)");
            return delimiters.Split(data);
        }
    
        /// <summary>
        /// Checks an incoming answer field by field and returns null, after logging, at the first
        /// check that fails. Only the timestamp, device id, answer, Origin and Location end up in
        /// the result.
        /// </summary>
        public static HandshakeAnswer GetAnswer(byte[] message)
        {
            var result = new HandshakeAnswer();

            string messageText = Encoding.UTF8.GetString(message);
            // The request and Connection lines are only searched for anywhere in the text; the
            // positional reads below assume they are the first two lines.
            if (!string.IsNullOrEmpty(messageText) && messageText.Contains("GET / m4aremote HTTP / 1.1") && messageText.Contains("Connection: Upgrade"))
            {
                if (messageText.Contains("\r\n"))
                {
                    // Normalising CRLF to LF lets a single Split('\n') handle both line endings; a
                    // lone \r stays inside its line.
                    messageText = messageText.Replace("\r\n", "\n");
                }

                // Dropping the request and Connection lines leaves the fields starting at index 0.
                string[] data = messageText.Split('\n').Skip(2).ToArray();

                // Exactly eight elements must remain: TimeStamp, Key, Key2, Key3, Result, Origin,
                // an unchecked line at index 6, and Location. Ten such lines with no final line
                // break give 8. With a final \r\n, the empty trailing element makes 9 and the
                // message is rejected.
                if (data.Length == 8)
                {
                    if (data[0].Contains("TimeStamp: "))
                    {
                        result.TimeStamp = DateTime.Now;
                    }
                    else
                    {
                        GlobalData.logger.Error("HandshakeAnswer GetAnswer timestamp ex:not found");
                        return null;
                    }
                    if (data[1].Contains("Sec-WebSocket-Key: "))
                    {
                        // Replace removes every occurrence of the prefix, so the rest of the line
                        // must parse as a GUID other than Guid.Empty.
                        if (Guid.TryParse(data[1].Replace("Sec-WebSocket-Key: ", ""), out Guid guid) && guid != Guid.Empty)
                        {
                            result.DeviceId = guid;
                        }
                        else
                        {
                            GlobalData.logger.Error("HandshakeAnswer GetAnswer deviceid ex:can't parse");
                            return null;
                        }
                    }
                    else
                    {
                        GlobalData.logger.Error("HandshakeAnswer GetAnswer device id ex:not found");
                        return null;
                    }
                    if (data[2].Contains("Sec-WebSocket-Key2: "))
                    {
                        // The reseller GUID must parse, be non-empty and equal
                        // GlobalData.ResellerId; it is only compared, not stored in the result.
                        if (Guid.TryParse(data[2].Replace("Sec-WebSocket-Key2: ", ""), out Guid resellerGuid) &&
                            resellerGuid != Guid.Empty && resellerGuid == GlobalData.ResellerId)
                        {

                        }
                        else
                        {
                           
                            // When parsing fails, TryParse leaves resellerGuid as Guid.Empty, so
                            // the log then shows the empty GUID.
                            GlobalData.logger.Error("HandshakeAnswer GetAnswer resseler id ex:" + resellerGuid);
                            return null;
                        }
                    }
                    else
                    {
                        GlobalData.logger.Error("HandshakeAnswer GetAnswer resseler id ex:not found");
                        return null;
                    }
                    if (data[3].Contains("Sec-WebSocket-Key3: "))
                    {
                        // Same rule as the reseller line, checked against GlobalData.MandantId and
                        // also not stored.
                        if (Guid.TryParse(data[3].Replace("Sec-WebSocket-Key3: ", ""), out Guid mandantGuid) &&
                            mandantGuid != Guid.Empty && mandantGuid == GlobalData.MandantId)
                        {

                        }
                        else
                        {

                            GlobalData.logger.Error("HandshakeAnswer GetAnswer mandant id ex:" + mandantGuid);
                            return null;
                        }
                    }
                    else
                    {
                        GlobalData.logger.Error("HandshakeAnswer GetAnswer mandant id ex:not found");
                        return null;
                    }
                    if (data[4].Contains("Result: "))
                    {
                        // The answer is whatever follows the prefix and must not be empty.
                        result.AnswerMessage = data[4].Replace("Result: ", "");
                        if (string.IsNullOrEmpty(result.AnswerMessage))
                        {
                            GlobalData.logger.Error("HandshakeAnswer GetAnswer answer ex:", "can't parse");
                            return null;
                        }
                    }
                    else
                    {
                        GlobalData.logger.Error("HandshakeAnswer GetAnswer answer ex:", "not found");
                        return null;

                    }
                    if (data[5].Contains("Origin: "))
                    {
                        result.Host = data[5].Replace("Origin: ", "");
                        if (!IPAddress.TryParse(result.Host, out IPAddress hostAddress))
                        {
                            GlobalData.logger.Error("HandshakeAnswer GetAnswer host ex:", "can't parse");
                            return null;
                        }
                    }
                    else
                    {
                        GlobalData.logger.Error("HandshakeAnswer GetAnswer host ex:", "not found");
                        return null;
                    }
                    // Index 6, normally the protocol line, is skipped, so that line may hold
                    // anything.
                    if (data[7].Contains("Sec-WebSocket-Location: "))
                    {
                        result.Url = data[7].Replace("Sec-WebSocket-Location: ", "");
                        // Location must be a literal IP address as well; only after this last
                        // check is the filled result returned.
                        if (!IPAddress.TryParse(result.Url, out IPAddress urlAddress))
                        {
                            GlobalData.logger.Error("HandshakeAnswer GetAnswer url ex:", "can't parse");
                            return null;
                        }

                        return result;
                    }
                    else
                    {
                        GlobalData.logger.Error("HandshakeAnswer GetAnswer url ex:", "not found");
                        return null;
                    }
                }
                else
                {
                    GlobalData.logger.Error("HandshakeAnswer GetAnswer:","another length");
                    return null;
                }
            }
            else
            {
                GlobalData.logger.Error("HandshakeAnswer GetAnswer   ex:", "header not found");
                return null;
            }

        }
    
        public static byte[] CreateHandshake(string url, string host, Guid deviceId, string method, Guid ownId, string key)
        {

            var headers = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            var header = "";
            headers.Add("GET / m4aremote HTTP / 1.1", "");
            headers.Add("Connection: Upgrade", "");
            headers.Add("TimeStamp: ", DateTime.UtcNow.ToString("dd.MM.yyyy hh:mm:ss:ffff"));
            headers.Add("Sec-WebSocket-Key: ", deviceId.ToString());
            headers.Add("Sec-WebSocket-Key1: ", ownId.ToString());
            headers.Add("Sec-WebSocket-Key2: ", key);
            headers.Add("Origin: ", url);
            headers.Add("Sec-WebSocket-Protocol: ", "remote");
            headers.Add("Sec-WebSocket-Location: ", host);

            foreach (var keyVal in headers)
            {
                header += keyVal.Key + keyVal.Value + "\r\n";
            }
            return Encoding.UTF8.GetBytes(header);
        }

        public static byte[] CreateHandshake(string origin, string host, string method, Guid ownId, string key)
        {
            var headers = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            var header = "";

            headers.Add("GET / m4aremote HTTP / 1.1", "");
            headers.Add("Connection: Upgrade", "");
            headers.Add("TimeStamp: ", DateTime.UtcNow.ToString("dd.MM.yyyy hh:mm:ss:ffff"));
            headers.Add("Sec-WebSocket-Key: ", ownId.ToString());
            headers.Add("Sec-WebSocket-Key1: ", key);
            // This key has no ": " suffix, so the line is the name followed directly by the GUID
            // text.
            headers.Add("Sec-Websocket-key2", GlobalData.ResellerId.ToString());
            headers.Add("Origin: ", "ws://" + origin + "/");
            headers.Add("Sec-WebSocket-Protocol: ", method);
            headers.Add("Sec-WebSocket-Location: ", host);

            foreach (var keyVal in headers)
            {
                header += keyVal.Key + keyVal.Value + "\r\n";
            }
            return Encoding.UTF8.GetBytes(header);
        }

        /// <summary>
        /// Serialises a StandartKey into the layout GetAuthQuestion reads. Key1 holds the bool as
        /// "True" or "False", and a Key2 line is added only when OtherIpAddress is not null,
        /// shifting the later lines by one.
        /// </summary>
        public static byte[] CreateAuthQuestion (StandartKey key)
        {
            var headers = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            var header = "";
            headers.Add("GET / m4aremote HTTP / 1.1", "");
            headers.Add("Connection: Upgrade", "");
            headers.Add("TimeStamp: ", DateTime.UtcNow.ToString("dd.MM.yyyy hh:mm:ss:ffff"));
            headers.Add("Sec-WebSocket-Key: ", key.Key);
            headers.Add("Sec-WebSocket-Key1: ", key.CanConnectCommand.ToString());
            if (key.OtherIpAddress != null)
            {
                headers.Add("Sec-WebSocket-Key2: ", key.OtherIpAddress);
            }

            // Host is written into Origin and Url into Location, while GetAuthQuestion reads
            // Origin back into Url and Location into Host.
            headers.Add("Origin: ", "ws://" + key.Host + "/");
            headers.Add("Sec-WebSocket-Protocol: ", "remote");
            headers.Add("Sec-WebSocket-Location: ", key.Url);

            foreach (var keyVal in headers)
            {
                header += keyVal.Key + keyVal.Value + "\r\n";
            }
            return Encoding.UTF8.GetBytes(header);
        }

        /// <summary>
        /// Returns null for a null or empty message or for nine or fewer elements after splitting.
        /// It throws a plain Exception carrying every problem found, and otherwise returns the
        /// filled key.
        /// </summary>
        public static StandartKey GetAuthQuestion(byte[] message)
        {
            string messageText;
            try
            {
                // GetString throws for a null array, and the catch turns that into a null result.
                messageText = Encoding.UTF8.GetString(message);
            }
            catch (Exception)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(messageText))
            {
                var addIndex = 0;
                string[] data = GetStrings(messageText);
                // More than eight elements leaves at least six after skipping three, enough for
                // the largest index read, 4 + addIndex = 5. For example, CreateAuthQuestion output
                // without Key2 has eight lines plus the empty element after the last \r\n, which
                // makes nine.
                if (data.Length > 8)
                {
                    StandartKey key = new StandartKey();
                    string exMessage = "";

                    // Skips the request, Connection and TimeStamp lines.
                    data = data.Skip(3).ToArray();
                    // A missing Key line adds no error; only a present but empty key does.
                    if (data[0].Contains("Sec-WebSocket-Key: "))
                    {
                        key.Key = data[0].Replace("Sec-WebSocket-Key: ", "");
                        if (string.IsNullOrEmpty(key.Key))
                        {
                            exMessage += "Key not found";
                        }
                    }
                    if (data[1].Contains("Sec-WebSocket-Key1: "))
                    {
                        if (bool.TryParse(data[1].Replace("Sec-WebSocket-Key1: ", ""), out bool canTakeCommand))
                        {
                            // Key2 is looked for only when Key1 parses as true. With false or an
                            // unparsable value, addIndex stays 0, so a Key2 line that is present
                            // anyway sits where Origin is expected and produces " url null".
                            if (canTakeCommand)
                            {
                                key.CanConnectCommand = canTakeCommand;
                                if (data[2].Contains("Sec-WebSocket-Key2: "))
                                {
                                    // addIndex moves the later positional reads past the Key2
                                    // line.
                                    addIndex++;
                                    key.OtherIpAddress = data[2].Replace("Sec-WebSocket-Key2: ", "");

                                    // An empty Key2 value is accepted; any other value must be an
                                    // IPv4 address.
                                    if (key.OtherIpAddress != "")
                                    {
                                        if (!IPAddress.TryParse(key.OtherIpAddress, out IPAddress orgIpAddress) || orgIpAddress.AddressFamily != AddressFamily.InterNetwork)
                                        {
                                            exMessage += " ip empty";
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        exMessage += "Key not found";
                    }
                    if (data[2 + addIndex].Contains("Origin: ws://"))
                    {
                        key.Url = data[2 + addIndex].Replace("Origin: ws://", "").Replace("/", "");
                        if (!IPAddress.TryParse(key.Url, out IPAddress urlIpAddress) || urlIpAddress.AddressFamily != AddressFamily.InterNetwork)
                        {
                            exMessage += " url empty";
                        }
                    }
                    else
                    {
                        exMessage += " url null";
                    }

                    // Index 3 + addIndex, the protocol line, is not checked.
                    if (data[4 + addIndex].Contains("Sec-WebSocket-Location: "))
                    {
                        key.Host = data[4 + addIndex].Replace("Sec-WebSocket-Location: ", "");
                        if (!IPAddress.TryParse(key.Host, out IPAddress hostIpAddress) || hostIpAddress.AddressFamily != AddressFamily.InterNetwork)
                        {
                            exMessage += " host empty";
                        }
                    }
                    else
                    {
                        exMessage += " host null";
                    }

                    // Problems accumulate instead of stopping at the first one, and the partly
                    // filled key is discarded when any problem exists.
                    if (exMessage != "")
                    {
                        throw new Exception(exMessage);
                    }
                    else
                    {
                        return key;
                    }

                }
            }
            return null;
        }
    }
}
