using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using welreTix.netcore.Data;
using welreTix.netcore.Instance.SocketInstance.SocketClient.HandshakeVarification;
using ErrorEventArgs = welreTix.netcore.Data.RemoteObjects.Signalling.ErrorEventArgs;

namespace welreTix.netcore.Instance.SocketInstance.SocketClient.Commands
{
    /// <summary>
    /// The gateway's end of a WebSocket a device opened to it: answers the upgrade request and the
    /// device's handshake (its CommandsType comes in Sec-WebSocket-Protocol), then reads frames. A
    /// text frame is a state the device reports ("sleep", "waked", "GatewayChanged"), a close frame
    /// stops the channel.
    /// </summary>
    public class StandartSocketCommand : ISocketCommand
    {
        protected Socket _socket;
        protected Stream _stream;
        protected bool _isSSL;
        protected string _url;
        protected string _ip;
        protected readonly SemaphoreSlim _sendGate = new SemaphoreSlim(1, 1);
        protected CancellationTokenSource _tokenSource = new CancellationTokenSource();

        public CommandsType Type { get; protected set; } = CommandsType.Standart;
        public Guid DeviceId { get; protected set; }
        public List<ReportDto> Reports { get; set; } = new List<ReportDto>();

        public event EventHandler<ErrorEventArgs> OnError;
        public event EventHandler<ErrorEventArgs> Stoped;
        /// <summary>
        /// Raised when the device starts or ends a job.
        /// </summary>
        public event EventHandler WorkStateChanged;
        /// <summary>
        /// Raised with a boxed bool as sender: whether the handshake succeeded.
        /// </summary>
        public event EventHandler Initializated;

        public StandartSocketCommand(Socket socket, bool isSSL, string url, string ip)
        {
            _socket = socket;
            _isSSL = isSSL;
            _url = url;
            _ip = ip;
        }

        /// <summary>
        /// Takes over the authenticated connection of another channel.
        /// </summary>
        protected StandartSocketCommand(StandartSocketCommand socket)
        {
            _socket = socket._socket;
            _stream = socket._stream;
            _isSSL = socket._isSSL;
            _url = socket._url;
            _ip = socket._ip;
            _sendGate = socket._sendGate;
            _tokenSource = socket._tokenSource;
            Type = socket.Type;
            DeviceId = socket.DeviceId;
            WorkStateChanged = socket.WorkStateChanged;
        }

        public async Task<bool> Authenticate()
        {
            try
            {
                Stream stream = new NetworkStream(_socket, true);
                if (_isSSL)
                {
                    var ssl = new SslStream(stream, false);
                    await ssl.AuthenticateAsServerAsync(GlobalData.GatewaySocket.GetCertificate());
                    stream = ssl;
                }
                _stream = stream;
                var upgrade = await ReadHttpRequest();
                var response = AuthHeader.CreateMSHandshake(upgrade);
                if (response == null)
                {
                    Initializated?.Invoke(false, EventArgs.Empty);
                    return false;
                }
                var responseBytes = Encoding.UTF8.GetBytes(response);
                await _stream.WriteAsync(responseBytes, 0, responseBytes.Length);
                var frame = await ReadFrame();
                var request = frame == null ? null : AuthHeader.GetRequest(Encoding.UTF8.GetString(frame.Value.Value));
                if (request == null || request.Key != CreateToken() || !System.Enum.TryParse(request.Method, out CommandsType type))
                {
                    Initializated?.Invoke(false, EventArgs.Empty);
                    return false;
                }
                Type = type;
                DeviceId = request.HostId;
                await SendFrame(AuthHeader.CreateHandshakeAnswer(request.Host, request.Url, GlobalData.DeviceId, request.Key), FrameType.Text);
                Initializated?.Invoke(true, EventArgs.Empty);
                return true;
            }
            catch (Exception ex)
            {
                GlobalData.logger?.LogError("socket command authenticate ex:" + ex.Message);
                Initializated?.Invoke(false, EventArgs.Empty);
                return false;
            }
        }

        public virtual async Task<bool> Start()
        {
            if (_stream == null)
                return false;
            var token = _tokenSource.Token;
            _ = Task.Run(async () => await Receive(token));
            return true;
        }

        private async Task Receive(CancellationToken token)
        {
            string error = null;
            while (!token.IsCancellationRequested)
            {
                KeyValuePair<FrameType, byte[]>? frame;
                try
                {
                    frame = await ReadFrame();
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    break;
                }
                if (frame == null || frame.Value.Key == FrameType.Close)
                    break;
                switch (frame.Value.Key)
                {
                    case FrameType.Text:
                        OnError?.Invoke(this, new ErrorEventArgs() { Error = Encoding.UTF8.GetString(frame.Value.Value), Side = false });
                        break;
                    case FrameType.Ping:
                        await SendFrame(frame.Value.Value, FrameType.Pong);
                        break;
                    case FrameType.Binary:
                        Received(frame.Value.Value);
                        break;
                }
            }
            if (!token.IsCancellationRequested)
                Stoped?.Invoke(this, new ErrorEventArgs() { Error = error, Side = false });
        }

        /// <summary>
        /// A binary message from the device: its first byte is the message type. A type 0 flips
        /// the device's work state. The id the backend gave the device replaces the one of its
        /// handshake. Reports the device hands in are kept in Reports until the
        /// server sends them on; any other request is answered empty (the device gets no data).
        /// </summary>
        protected virtual void Received(byte[] message)
        {
            if (message.Length == 0)
                return;
            if (message[0] == 0)
            {
                WorkStateChanged?.Invoke(this, EventArgs.Empty);
            }
            else if (message[0] == SocketClients.SendDeviceIdType)
            {
                DeviceId = JsonConvert.DeserializeObject<Guid>(Encoding.UTF8.GetString(message, 1, message.Length - 1));
            }
            else if (message[0] == SocketClients.InsertNewReportsType)
            {
                var reports = JsonConvert.DeserializeObject<List<ReportDto>>(Encoding.UTF8.GetString(message, 1, message.Length - 1));
                if (reports != null)
                    Reports.AddRange(reports);
                _ = SendObject(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reports != null)), message[0]);
            }
            else if (message[0] >= SocketClients.FirstRequestType)
            {
                _ = SendObject(new byte[0], message[0]);
            }
        }

        public async Task<bool> SendObject(byte[] data, int type)
        {
            var message = new byte[data.Length + 1];
            message[0] = (byte)type;
            Buffer.BlockCopy(data, 0, message, 1, data.Length);
            return await SendFrame(message, FrameType.Binary);
        }

        protected async Task<bool> SendFrame(byte[] payload, FrameType frameType)
        {
            if (_stream == null)
                return false;
            await _sendGate.WaitAsync();
            try
            {
                var frame = AuthHeader.CreateHeader(payload, frameType);
                await _stream.WriteAsync(frame, 0, frame.Length);
                await _stream.FlushAsync();
                return true;
            }
            catch (Exception ex)
            {
                OnError?.Invoke(this, new ErrorEventArgs() { Error = ex.Message, Side = true });
                return false;
            }
            finally
            {
                _sendGate.Release();
            }
        }

        public async Task<bool> Stop()
        {
            if (_tokenSource.IsCancellationRequested)
                return true;
            await SendFrame(new byte[0], FrameType.Close);
            _tokenSource.Cancel();
            try
            {
                _stream?.Dispose();
                _socket.Close();
            }
            catch (Exception)
            {
                return false;
            }
            Stoped?.Invoke(this, new ErrorEventArgs() { Side = true });
            return true;
        }

        /// <summary>
        /// Hands the device its tasks (type 4).
        /// </summary>
        public void GetTasks(List<TaskEventDto> tasks)
        {
            foreach (var task in tasks)
            {
                _ = SendObject(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(task)), 4);
            }
        }

        /// <summary>
        /// Hands the device its deployments (type 5).
        /// </summary>
        public void GetDevelopments(List<DeploymentMappingDto> deployments)
        {
            _ = SendObject(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(deployments)), 5);
        }

        private async Task<string> ReadHttpRequest()
        {
            var request = new StringBuilder();
            var one = new byte[1];
            while (!request.ToString().EndsWith("\r\n\r\n"))
            {
                if (await _stream.ReadAsync(one, 0, 1) == 0)
                    break;
                request.Append((char)one[0]);
            }
            return request.ToString();
        }

        private async Task<KeyValuePair<FrameType, byte[]>?> ReadFrame()
        {
            var head = await ReadExactly(2);
            if (head == null)
                return null;
            var frameType = (FrameType)(head[0] & 0x0F);
            var masked = (head[1] & 0x80) != 0;
            long length = head[1] & 0x7F;
            if (length == 126)
            {
                var ext = await ReadExactly(2);
                length = (ext[0] << 8) | ext[1];
            }
            else if (length == 127)
            {
                var ext = await ReadExactly(8);
                length = 0;
                for (int i = 0; i < 8; i++)
                    length = (length << 8) | ext[i];
            }
            var mask = masked ? await ReadExactly(4) : null;
            var payload = await ReadExactly((int)length);
            if (payload == null)
                return null;
            if (masked)
            {
                for (int i = 0; i < payload.Length; i++)
                    payload[i] ^= mask[i % 4];
            }
            return new KeyValuePair<FrameType, byte[]>(frameType, payload);
        }

        private async Task<byte[]> ReadExactly(int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = await _stream.ReadAsync(buffer, read, count - read);
                if (n == 0)
                    return null;
                read += n;
            }
            return buffer;
        }

        private static string CreateToken()
        {
            using (var sha512 = SHA512.Create())
            {
                return BitConverter.ToString(sha512.ComputeHash(Encoding.UTF8.GetBytes(GlobalData.MandantId.ToString() + GlobalData.CustomerId.ToString() + GlobalData.ResellerId.ToString()))).Replace("-", "");
            }
        }
    }
}
