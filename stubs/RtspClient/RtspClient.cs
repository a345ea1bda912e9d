// Stand-in for the RTSP client core (outside code no registry serves) that 014's IotHelper uses:
// an RTSP/1.0 client over TCP (OPTIONS, DESCRIBE, SETUP interleaved, PLAY) that raises one
// RawVideoFrame per RTP frame of the first video track. Basic authentication only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.RemoteHelper.Classes.IotHelper.RtspClientCreator
{
    internal class RtspRequestMessage
    {
        public RtspMethod Method { get; }
        public Uri ConnectionUri { get; }
        public uint CSeq { get; set; }
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public RtspRequestMessage(RtspMethod method, Uri connectionUri)
        {
            Method = method;
            ConnectionUri = connectionUri;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(Method.ToString().Replace('_', '-')).Append(' ').Append(ConnectionUri).Append(" RTSP/1.0\r\n");
            builder.Append("CSeq: ").Append(CSeq).Append("\r\n");
            foreach (var header in Headers)
            {
                builder.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
            }
            builder.Append("\r\n");
            return builder.ToString();
        }
    }

    internal class RtspResponseMessage
    {
        public int StatusCode { get; private set; }
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        public string Body { get; set; } = "";

        public static RtspResponseMessage Parse(string head)
        {
            string[] lines = head.Split("\r\n");
            string[] status = lines[0].Split(' ');
            if (status.Length < 2 || !status[0].StartsWith("RTSP/") || !int.TryParse(status[1], out int code))
            {
                throw new RtspClientException("Invalid RTSP response: " + lines[0]);
            }
            var response = new RtspResponseMessage { StatusCode = code };
            foreach (string line in lines.Skip(1))
            {
                int index = line.IndexOf(':');
                if (index > 0)
                {
                    response.Headers[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
                }
            }
            return response;
        }
    }

    internal struct RtpPacket
    {
        public int SeqNumber;
        public uint Timestamp;
        public int PayloadType;
        public bool MarkerBit;
        public ArraySegment<byte> PayloadSegment;

        /// <summary>
        /// RFC 3550 fixed header, CSRC list, extension and padding are skipped.
        /// </summary>
        public static bool TryParse(ArraySegment<byte> segment, out RtpPacket packet)
        {
            packet = new RtpPacket();
            if (segment.Count < 12 || (segment.Array[segment.Offset] >> 6) != 2)
            {
                return false;
            }
            byte[] b = segment.Array;
            int o = segment.Offset;
            bool padding = (b[o] & 0x20) != 0;
            bool extension = (b[o] & 0x10) != 0;
            int csrcCount = b[o] & 0x0F;
            packet.MarkerBit = (b[o + 1] & 0x80) != 0;
            packet.PayloadType = b[o + 1] & 0x7F;
            packet.SeqNumber = BigEndianConverter.ReadUInt16(b, o + 2);
            packet.Timestamp = BigEndianConverter.ReadUInt32(b, o + 4);
            int headerLength = 12 + csrcCount * 4;
            if (extension)
            {
                if (segment.Count < headerLength + 4)
                {
                    return false;
                }
                headerLength += 4 + BigEndianConverter.ReadUInt16(b, o + headerLength + 2) * 4;
            }
            int payloadLength = segment.Count - headerLength - (padding ? b[o + segment.Count - 1] : 0);
            if (payloadLength < 0)
            {
                return false;
            }
            packet.PayloadSegment = new ArraySegment<byte>(b, o + headerLength, payloadLength);
            return true;
        }
    }

    public class RtspClient : IRtspClient
    {
        private TcpClient _tcpClient;
        private Stream _stream;
        private uint _cSeq;
        private string _session;
        private Authenticator _authenticator;
        private readonly MemoryStream _frame = new MemoryStream();

        public ConnectionParameters ConnectionParameters { get; }
        public event EventHandler<RawFrame> FrameReceived;

        public RtspClient(ConnectionParameters connectionParameters)
        {
            ConnectionParameters = connectionParameters ?? throw new ArgumentNullException(nameof(connectionParameters));
        }

        public async Task ConnectAsync(CancellationToken token)
        {
            Uri uri = ConnectionParameters.ConnectionUri;
            try
            {
                _tcpClient = new TcpClient();
                await _tcpClient.ConnectAsync(uri.Host, uri.Port > 0 ? uri.Port : 554, token);
                _stream = _tcpClient.GetStream();
            }
            catch (SocketException e)
            {
                throw new RtspClientException("Connection error: " + e.Message, e);
            }

            await ExecuteAsync(new RtspRequestMessage(RtspMethod.OPTIONS, uri), token);
            var describe = new RtspRequestMessage(RtspMethod.DESCRIBE, uri);
            describe.Headers["Accept"] = "application/sdp";
            RtspResponseMessage description = await ExecuteAsync(describe, token);

            Uri trackUri = GetVideoTrackUri(uri, description.Body);
            var setup = new RtspRequestMessage(RtspMethod.SETUP, trackUri);
            setup.Headers["Transport"] = "RTP/AVP/TCP;unicast;interleaved=0-1";
            RtspResponseMessage setupResponse = await ExecuteAsync(setup, token);
            if (!setupResponse.Headers.TryGetValue("Session", out _session))
            {
                throw new RtspClientException("SETUP answer has no session");
            }
            _session = _session.Split(';')[0];

            var play = new RtspRequestMessage(RtspMethod.PLAY, uri);
            play.Headers["Range"] = "npt=0.000-";
            await ExecuteAsync(play, token);
        }

        /// <summary>
        /// Reads interleaved packets until one whole frame (up to the RTP marker bit) of channel 0
        /// has been raised through FrameReceived.
        /// </summary>
        public async Task ReceiveAsync(CancellationToken token)
        {
            if (_stream == null)
            {
                throw new RtspClientException("Not connected");
            }
            byte[] header = new byte[TpktHeader.Size];
            while (true)
            {
                await ReadExactAsync(header, 1, token);
                if (header[0] != TpktHeader.Id)
                {
                    // An RTSP message between the packets (e.g. an answer); its head is skipped.
                    await ReadHeadAsync(header[0], token);
                    continue;
                }
                await ReadExactAsync(header, 3, token, 1);
                int channel = header[1];
                byte[] payload = new byte[BigEndianConverter.ReadUInt16(header, 2)];
                await ReadExactAsync(payload, payload.Length, token);
                if (channel != 0 || !RtpPacket.TryParse(new ArraySegment<byte>(payload), out RtpPacket packet))
                {
                    continue;
                }
                _frame.Write(packet.PayloadSegment.Array, packet.PayloadSegment.Offset, packet.PayloadSegment.Count);
                if (packet.MarkerBit)
                {
                    byte[] frame = _frame.ToArray();
                    _frame.SetLength(0);
                    FrameReceived?.Invoke(this, new RawVideoFrame(DateTime.UtcNow, new ArraySegment<byte>(frame)));
                    return;
                }
            }
        }

        private async Task<RtspResponseMessage> ExecuteAsync(RtspRequestMessage request, CancellationToken token, bool retried = false)
        {
            request.CSeq = ++_cSeq;
            if (_session != null)
            {
                request.Headers["Session"] = _session;
            }
            if (_authenticator != null)
            {
                request.Headers["Authorization"] = _authenticator.GetResponse(_cSeq, request.ConnectionUri.ToString(), request.Method.ToString(), Array.Empty<byte>());
            }
            byte[] data = Encoding.ASCII.GetBytes(request.ToString());
            await _stream.WriteAsync(data, 0, data.Length, token);

            byte[] first = new byte[1];
            await ReadExactAsync(first, 1, token);
            RtspResponseMessage response = RtspResponseMessage.Parse(await ReadHeadAsync(first[0], token));
            if (response.Headers.TryGetValue("Content-Length", out string length) && int.TryParse(length, out int bodyLength) && bodyLength > 0)
            {
                byte[] body = new byte[bodyLength];
                await ReadExactAsync(body, bodyLength, token);
                response.Body = Encoding.UTF8.GetString(body);
            }

            if (response.StatusCode == 401 && !retried && !string.IsNullOrEmpty(ConnectionParameters.Credentials.UserName)
                && response.Headers.TryGetValue("WWW-Authenticate", out string scheme) && scheme.StartsWith("Basic", System.StringComparison.OrdinalIgnoreCase))
            {
                _authenticator = new BasicAuthenticator(ConnectionParameters.Credentials);
                return await ExecuteAsync(request, token, true);
            }
            if (response.StatusCode != 200)
            {
                throw new RtspClientException($"{request.Method} failed: {response.StatusCode}");
            }
            return response;
        }

        private static Uri GetVideoTrackUri(Uri uri, string sdp)
        {
            bool video = false;
            foreach (string line in sdp.Split('\n').Select(y => y.Trim()))
            {
                if (line.StartsWith("m="))
                {
                    video = line.StartsWith("m=video");
                }
                else if (video && line.StartsWith("a=control:"))
                {
                    string control = line.Substring("a=control:".Length);
                    if (control == "*")
                    {
                        return uri;
                    }
                    if (Uri.TryCreate(control, UriKind.Absolute, out Uri absolute))
                    {
                        return absolute;
                    }
                    return new Uri(uri.ToString().TrimEnd('/') + "/" + control);
                }
            }
            if (!sdp.Contains("m=video"))
            {
                throw new RtspClientException("No video track");
            }
            return uri;
        }

        private async Task<string> ReadHeadAsync(byte first, CancellationToken token)
        {
            var head = new List<byte> { first };
            byte[] one = new byte[1];
            while (!(head.Count >= 4 && head[^4] == '\r' && head[^3] == '\n' && head[^2] == '\r' && head[^1] == '\n'))
            {
                await ReadExactAsync(one, 1, token);
                head.Add(one[0]);
            }
            return Encoding.ASCII.GetString(head.ToArray(), 0, head.Count - 4);
        }

        private async Task ReadExactAsync(byte[] buffer, int count, CancellationToken token, int offset = 0)
        {
            int read = 0;
            while (read < count)
            {
                int n = await _stream.ReadAsync(buffer, offset + read, count - read, token);
                if (n == 0)
                {
                    throw new RtspClientException("Connection closed");
                }
                read += n;
            }
        }

        public void Dispose()
        {
            if (_stream != null && _session != null)
            {
                try
                {
                    var teardown = new RtspRequestMessage(RtspMethod.TEARDOWN, ConnectionParameters.ConnectionUri) { CSeq = ++_cSeq };
                    teardown.Headers["Session"] = _session;
                    byte[] data = Encoding.ASCII.GetBytes(teardown.ToString());
                    _stream.Write(data, 0, data.Length);
                }
                catch
                {
                }
            }
            _stream?.Dispose();
            _tcpClient?.Dispose();
        }
    }
}
