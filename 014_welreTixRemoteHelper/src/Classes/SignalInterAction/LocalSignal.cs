using welreTix.RemoteHelper.Classes.SignalClasses;
using welreTix.RemoteHelper.Classes.WebSocket;
using welreTix.RemoteHelper.Enums;
using welreTix.RemoteHelper.Helper;
using welreTix.RemoteHelper.Interfasces;
using welreTix.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.RemoteHelper.Classes.SignalInterAction
{
    public partial class LocalSignal : ISocket
    {
        /// <summary>
        /// Sent as the Sec-WebSocket-Key value of the handshake, then replaced by the device id
        /// that the server's answer carries once Auth has compared the two.
        /// </summary>
        private Guid _deviceId;
        private string _hash = "";
        private GetMandantResseller _resseller;
        /// <summary>
        /// Tri-state result of joining the room: null while ConnectRoom is still running, then true
        /// or false; Init waits for it to leave null, and SocketReceivedError settles it to false
        /// if it is still null.
        /// </summary>
        private bool? _isConnected = null;
        private Stream _stream;
        /// <summary>
        /// Null until SocketReceivedError or SocketReceivedDisconnect settles it to false; the two
        /// handlers treat a true value as one of the conditions for raising Stoped directly.
        /// </summary>
        private bool? _isAutetincated;
        private ClientWebSocket _socket;
        private string _url;
        private int _port;
        /// <summary>
        /// Set to the current time by Init right before it waits for the room join to finish.
        /// </summary>
        public DateTime _datePing;
        private DateTime _datePong;
        /// <summary>
        /// Same settling pattern as the other nullable flags; the handlers only test it against
        /// null and never read its value.
        /// </summary>
        private bool? _isOpened;
        /// <summary>
        /// Shared cancellation source for every send and receive. ConnectRoom and
        /// ReceiveSocketAnswer swap it for time-limited sources, and the successful phases swap in
        /// unlimited ones, so code holding an older instance does not see later cancels.
        /// </summary>
        private CancellationTokenSource _source = new CancellationTokenSource();
        private bool _toAuth;
        public bool IsOpenned { get; set; }
        public bool Started { get; set; }
        public bool IsPaused { get; set; }
        public bool ScreenToSmall { get; set; }
        public DateTime StopedTimer { get; set; }
        public double CurrentSize { get; set; }
        public int SettedTime { get; set; }
        public List<Screen> Screens { get; set; }
        public Screen CurrentScreen { get; set; }
        public double CurrentMouseSize { get; set; }

        /// <summary>
        /// Only stores the settings and creates the socket; nothing connects until Init runs
        /// Connect. The url is also compared against local addresses in Auth and put into the
        /// wss/ws address.
        /// </summary>
        public LocalSignal(string url, int port, Guid deviceId, string hash = "")
        {
            _socket = new ClientWebSocket();
            _url = url;
            _port = port;
            _hash = hash;
            _deviceId = deviceId;
        }

        private void _socket_Resumed(object? sender, EventArgs e)
        {
            IsPaused = false;
        }

        private void _socket_Paused(object? sender, EventArgs e)
        {
            IsPaused = true;
        }

        public event EventHandler StartedCompleted;
        public event EventHandler<Classes.Events.StopEventArgs> Stoped;
        public event EventHandler<Classes.Events.DataFrameEventArgs> Received;
        public event EventHandler<Classes.Events.DataFrameEventArgs> ReceivedClipboard;
        public event EventHandler<Classes.Events.NewQualityEventArgs> QualityChanged;

        /// <summary>
        /// Raises StartedCompleted before it sets the flags, so a handler that reads IsOpenned or
        /// Started during the event still sees their earlier values.
        /// </summary>
        private void SocketCanStart(object? sender, EventArgs e)
        {
            StartedCompleted?.Invoke(null, null);
            IsOpenned = true;
            Started = true;
        }

        /// <summary>
        /// The first byte of a frame selects its meaning and the rest is the payload. For example,
        /// the frame {0xfe, 1, 2} raises Received with {1, 2}. A single-byte 0xfd frame toggles
        /// IsPaused instead.
        /// </summary>
        private void SocketReceivedFrame(object? sender, WebSocket.WebSocket.FrameEvent e)
        {
            // A frame needs at least two bytes before a tag can be split from a payload;
            // single-byte frames only go to the pause check below.
            if (e.Data != null && e.Data.Length > 1)
            {
                byte[] buff = new byte[e.Data.Length - 1];
                Buffer.BlockCopy(e.Data, 1, buff, 0, e.Data.Length - 1);

                if (e.Data[0] == 0xff)
                {
                    ReceivedClipboard?.Invoke(null, new Classes.Events.DataFrameEventArgs() { Data = buff });
                }
                else if (e.Data[0] == 0xfe)
                {
                    Received?.Invoke(null, new Classes.Events.DataFrameEventArgs() { Data = buff });
                }
                else
                {
                    // Every tag other than 0xff and 0xfe is read as a new quality value: an Int32
                    // taken from the first four payload bytes in the machine's byte order, with
                    // AutoQuality forced off.
                    QualityChanged?.Invoke(null, new Classes.Events.NewQualityEventArgs() { AutoQuality = false, CurrentQuality = BitConverter.ToInt32(buff, 0) });
                }
            }
            // This check is separate from the one above, so a lone 0xfd byte reaches it without
            // raising any data event.
            if (e.Data != null && e.Data.Length == 1 && e.Data[0] == 0xfd)
            {
                IsPaused = !IsPaused;
            }
        }

        /// <summary>
        /// Only a session that has passed every stage raises Stoped here. Before that, each error
        /// settles the first stage still unknown, in the order connected, authenticated, opened,
        /// and returns. Once all of them are set, the error only clears IsOpenned and Started.
        /// </summary>
        private void SocketReceivedError(object? sender, Classes.Events.StopEventArgs e)
        {
            if (_isConnected != null && _isConnected.Value && _isAutetincated != null && _isAutetincated.Value && _isOpened != null && IsOpenned && Started)
            {
                Stoped?.Invoke(sender, e);
                return;
            }
            // Setting the flag to false ends the 50 ms wait in Init, which then returns false for
            // the connection.
            if (_isConnected == null)
            {
                _isConnected = false;
                return;
            }

            if (_isAutetincated == null)
            {
                _isAutetincated = false;
                return;
            }

            if (_isOpened == null)
            {
                _isOpened = false;
                return;
            }

            // Reached only once all three stage flags are set but the session is not fully
            // running; no event is raised on this path.
            IsOpenned = false;
            Started = false;
        }

        /// <summary>
        /// Works like SocketReceivedError but ignores the connection flag. Once the authentication
        /// and open flags are both set, the final case still raises Stoped after it clears the
        /// flags.
        /// </summary>
        private void SocketReceivedDisconnect(object? sender, Classes.Events.StopEventArgs e)
        {
            if (_isAutetincated != null && _isAutetincated.Value && _isOpened != null && IsOpenned && Started)
            {
                Stoped?.Invoke(sender, e);
                return;
            }

            if (_isAutetincated == null)
            {
                _isAutetincated = false;
                return;
            }
            if (_isOpened == null)
            {
                _isOpened = false;
                return;
            }
            IsOpenned = false;
            Started = false;
            Stoped?.Invoke(sender, e);
        }

        /// <summary>
        /// Returns true or false from the room join when the whole sequence runs. It returns false
        /// when Connect fails or the room wait is cancelled, and null when GetValue is false, when
        /// an exception escapes, or when Authotificate returns true. On true, a background receive
        /// loop is left running, and Init returns without waiting for it.
        /// </summary>
        public async Task<bool?> Init(string url, Room room, SessionsEnum session)
        {
            // The reseller object is created here and is later used by Auth, GetAnswer and
            // ReceiveSocketAnswer for token and id checks, so Init must run before those methods.
            _resseller = new GetMandantResseller();
            if (_resseller.GetValue())
            {
                try
                {
                    if (await Connect())
                    {
                        // The room join and the receive loop below run only when Authotificate
                        // reports false; a true result skips straight to the null return.
                        if (!await Authotificate(room, session))
                        {
                            // Resetting to null makes the polling loop below wait for the
                            // background ConnectRoom to decide the result.
                            _isConnected = null;
                            // The task is not awaited; ConnectRoom reports its outcome only
                            // through _isConnected, which the loop below polls.
                            Task.Factory.StartNew(async () =>
                            {
                                await ConnectRoom(room, session);
                            });
                            _datePing = DateTime.Now;
                            _datePong = DateTime.Now;
                            // Polls every 50 ms. ConnectRoom replaces _source with 60-second
                            // sources while it sends and receives, and this loop reads whichever
                            // instance is current, so a timed-out step there ends the wait as
                            // well.
                            while (_isConnected == null && !_source.IsCancellationRequested)
                            {
                                await Task.Delay(50);
                            }
                            if (_source.IsCancellationRequested)
                            {
                                return false;
                            }
                            // Only a successful join starts the receive loop; on false, Init
                            // returns false without reading anything more from the socket.
                            if (_isConnected.Value)
                            {
                                // Background receive loop: each pass reads one logical message and
                                // raises an event for it, until _source is cancelled, for example
                                // by Stop, or a close, error or bad socket state ends it.
                                Task.Factory.StartNew(async delegate ()
                                {
                                    // Each single receive fills at most 8192 bytes; longer
                                    // messages are completed through the length prefix below.
                                    byte[] recBytes = new byte[8192];
                                    do
                                    {
                                        WebSocketReceiveResult? received = null;
                                        do
                                        {
                                            // Reads happen only while the socket is open. A socket
                                            // that is still connecting gets up to 30 seconds to
                                            // open, and any other state ends the loop with Stoped.
                                            if (_socket.State == WebSocketState.Open)
                                            {
                                                try
                                                {
                                                    received = await _socket.ReceiveAsync(recBytes, _source.Token);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Stoped?.Invoke(null, new Classes.Events.StopEventArgs() { Side = true, Error = ex.Message });
                                                    return;
                                                }
                                                string? receivedMessage = "";
                                                // Text messages go to Received and binary ones to
                                                // ReceivedClipboard, matching Send and
                                                // SendClipBoard, and both use the same four-byte
                                                // length prefix.
                                                switch (received.MessageType)
                                                {
                                                    case WebSocketMessageType.Text:
                                                    case WebSocketMessageType.Binary:
                                                        // A chunk shorter than the four-byte prefix cannot
                                                        // hold a length, so it is dropped without an event.
                                                        if (received.Count < 4)
                                                        {
                                                            break;
                                                        }
                                                        using (MemoryStream stream = new MemoryStream())
                                                        {
                                                            // The first four bytes hold the total message
                                                            // length, prefix included; the rest of this first
                                                            // chunk is already payload and goes into the stream
                                                            // at once.
                                                            byte[] recbytesLength = new byte[4];
                                                            byte[] bufferLGTH = new byte[received.Count - 4];
                                                            int streamLenght = 0;
                                                            Buffer.BlockCopy(recBytes, 0, recbytesLength, 0, 4);
                                                            Buffer.BlockCopy(recBytes, 4, bufferLGTH, 0, bufferLGTH.Length);
                                                            streamLenght = BitConverter.ToInt32(recbytesLength);
                                                            stream.Write(bufferLGTH, 0, bufferLGTH.Length);
                                                            // The length counts the prefix, as Send writes it.
                                                            // Example: a 10000-byte payload arrives with length
                                                            // 10004; if the first read returns 8192 bytes, 8188
                                                            // are payload and 10004 - 8192 = 1812 bytes remain,
                                                            // read into a 1812-byte buffer.
                                                            if (streamLenght > received.Count)
                                                            {
                                                                int remaining = streamLenght - received.Count;
                                                                bufferLGTH = new byte[Math.Min(remaining, recBytes.Length)];
                                                                bool receiveFailed = false;
                                                                while (remaining > 0)
                                                                {
                                                                    try
                                                                    {
                                                                        // Each read asks for at most the remaining count, so
                                                                        // no bytes of the next message are pulled into this
                                                                        // one.
                                                                        received = await _socket.ReceiveAsync(new ArraySegment<byte>(bufferLGTH, 0, Math.Min(remaining, bufferLGTH.Length)), _source.Token);
                                                                    }
                                                                    catch
                                                                    {
                                                                        receiveFailed = true;
                                                                        break;
                                                                    }
                                                                    stream.Write(bufferLGTH, 0, received.Count);
                                                                    remaining -= received.Count;
                                                                    // Stops early at the end of the WebSocket message or
                                                                    // on an empty read, even if the prefix promised
                                                                    // more; the stream then holds what actually arrived.
                                                                    if (received.EndOfMessage || received.Count == 0)
                                                                    {
                                                                        break;
                                                                    }
                                                                }
                                                                // A failed follow-up read skips the event and goes
                                                                // straight to the inner loop's condition.
                                                                if (receiveFailed)
                                                                {
                                                                    continue;
                                                                }
                                                            }
                                                            // Uses the type of the last read, which for a
                                                            // message split across reads is the type of its
                                                            // final part.
                                                            if (received.MessageType == WebSocketMessageType.Text)
                                                            {
                                                                Received?.Invoke(new object(), new Classes.Events.DataFrameEventArgs() { Data = stream.ToArray() });
                                                            }
                                                            else
                                                            {
                                                                ReceivedClipboard?.Invoke(null, new Classes.Events.DataFrameEventArgs() { Data = stream.ToArray() });
                                                            }
                                                        }
                                                        break;
                                                    // A close message ends the loop and raises Stoped
                                                    // with Side set and any received bytes decoded as
                                                    // UTF-8 as the reason; an empty close gives an empty
                                                    // reason.
                                                    case WebSocketMessageType.Close:
                                                        receivedMessage = "";
                                                        if (received.Count > 0)
                                                        {
                                                            using (MemoryStream stream = new MemoryStream())
                                                            {
                                                                stream.Write(recBytes, 0, received.Count);
                                                                recBytes = stream.ToArray();
                                                            }

                                                            try
                                                            {
                                                                receivedMessage = System.Text.Encoding.UTF8.GetString(recBytes);
                                                            }
                                                            catch
                                                            {
                                                                receivedMessage = "";
                                                            }
                                                        }

                                                        Stoped?.Invoke(null, new Classes.Events.StopEventArgs() { Side = true, Error = receivedMessage });
                                                        return;
                                                    default:
                                                        break;
                                                }
                                            }
                                            else if (_socket.State == WebSocketState.Connecting)
                                            {
                                                // A fresh 30-second source bounds only this wait and
                                                // is not linked to _source. Once the socket opens,
                                                // the break leaves the inner loop and a new outer
                                                // pass starts reading.
                                                CancellationTokenSource getException = new CancellationTokenSource();
                                                getException.CancelAfter(new TimeSpan(0, 0, 30));
                                                while (_socket.State != WebSocketState.Open && !getException.IsCancellationRequested)
                                                {
                                                    await Task.Delay(10);
                                                }
                                                if (!getException.IsCancellationRequested)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    Stoped?.Invoke(null, new Classes.Events.StopEventArgs() { Error = _socket.State.ToString() });
                                                }
                                            }
                                            else
                                            {
                                                // Closed, aborted or other states stop the loop for
                                                // good after Stoped reports the state name.
                                                Stoped?.Invoke(null, new Classes.Events.StopEventArgs() { Error = _socket.State.ToString() });
                                                return;
                                            }
                                        } while (!received.EndOfMessage);
                                        received = null;
                                    } while (!_source.IsCancellationRequested);
                                });
                            }
                            return _isConnected.Value;
                        }
                        return null;
                    }
                    return false;
                }
                catch
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Joins the room after authentication: it sends the word "remote", then a 36-byte room
        /// request, then waits for a text reply. Only the reply "connected" sets _isConnected to
        /// true, and every failure sets it to false, which is the signal Init polls for.
        /// </summary>
        private async Task ConnectRoom(Room room, SessionsEnum session)
        {
            try
            {
                // This first send still uses the _source left by Auth; the 60-second limits are
                // set up only after it.
                await _socket.SendAsync(new ArraySegment<byte>(System.Text.Encoding.UTF8.GetBytes("remote")), WebSocketMessageType.Text, true, _source.Token);
            }
            catch
            {
                _isConnected = false;
                return;
            }
            byte[] helper = room.DeviceId.ToByteArray();
            byte[] helper2 = room.TicketId.ToByteArray();
            byte[] helper3 = BitConverter.GetBytes((int)session);
            // Layout of the request: bytes 0 to 15 hold the device Guid, bytes 16 to 31 the ticket
            // Guid, and bytes 32 to 35 the session enum as an Int32 in the machine's byte order,
            // for 16 + 16 + 4 = 36 bytes.
            byte[] result = new byte[36];
            Buffer.BlockCopy(helper, 0, result, 0, 16);
            Buffer.BlockCopy(helper2, 0, result, 16, 16);
            Buffer.BlockCopy(helper3, 0, result, 32, 4);
            byte[] recBytes = new byte[8192];
            // Each step gets its own 60-second source; the polling loop in Init also watches
            // _source, so a timeout here ends that wait too.
            _source = new CancellationTokenSource();
            _source.CancelAfter(60000);
            try
            {
                await _socket.SendAsync(new ArraySegment<byte>(result), WebSocketMessageType.Text, true, _source.Token);
            }
            catch
            {
                _isConnected = false;
                return;
            }
            _source = new CancellationTokenSource();
            _source.CancelAfter(60000);
            WebSocketReceiveResult received;
            // Binary and close messages are skipped; only a text message is taken as the server's
            // reply. Only the first 8192 bytes of that read are used.
            do
            {
                try
                {
                    received = await _socket.ReceiveAsync(recBytes, _source.Token);
                }
                catch
                {
                    _isConnected = false;
                    return;
                }
            } while (received.MessageType != WebSocketMessageType.Text);
            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(recBytes, 0, received.Count);
                string receivedMessage;
                try
                {
                    receivedMessage = System.Text.Encoding.UTF8.GetString(stream.ToArray());
                }
                catch
                {
                    _isConnected = false;
                    return;
                }
                // An exact, case-sensitive match. On success, _source becomes a new source with no
                // time limit, so the later receive loop is not cut off after 60 seconds.
                if (receivedMessage == "connected")
                {
                    _source = new CancellationTokenSource();
                    _isConnected = true;
                    return;
                }
                _isConnected = false;
            }
        }

        /// <summary>
        /// Reads the server's opening question through ReceiveSocketAnswer and then runs Auth. It
        /// returns true only when Auth succeeds, after the follow-up messages have been sent; every
        /// earlier branch returns false, and some of them close the socket first.
        /// </summary>
        private async Task<bool> Authotificate(Room room, SessionsEnum session)
        {
            KeyValuePair<bool, string> answer = new KeyValuePair<bool, string>();
            try
            {
                answer = await ReceiveSocketAnswer(_url);
            }
            catch
            {
                return false;
            }
            // Key is the negated CanConnectCommand, and Value is the other IP address from the
            // question.
            if (!answer.Key)
            {
                // A non-empty other address makes the socket close with the reason "newConnect",
                // and authentication ends there.
                if (!string.IsNullOrEmpty(answer.Value))
                {
                    try
                    {
                        await _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "newConnect", new CancellationTokenSource().Token);
                    }
                    catch
                    {

                    }
                    return false;
                }
            }
            else
            {
                // A true Key, meaning the question had Sec-WebSocket-Key1 false or missing, ends
                // authentication without closing the socket.
                return false;
            }

            if (await Auth(false))
            {
                // Sent through Send, so it goes out with the four-byte length prefix: 6, 0, 0, 0,
                // 3, 0 in little-endian order.
                await Send(new byte[2] { 3, 0 });
                // The second byte of the 245 message is 0 when CanAuth returns true and 1
                // otherwise; no 245 message is sent unless _toAuth is set.
                if (_toAuth)
                {
                    if (CanAuth())
                    {
                        await Send(new byte[2] { 245, 0 });
                    }
                    else
                    {
                        await Send(new byte[2] { 245, 1 });
                    }
                }
                return true;
            }
            else
            {
                // A failed Auth closes the socket with PolicyViolation; errors from the close are
                // swallowed and the result is false either way.
                try
                {
                    await _socket.CloseAsync(WebSocketCloseStatus.PolicyViolation, "auth excteption", new CancellationTokenSource().Token);
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Finds the local IPv4 address that shares the first three dot-separated parts of _url,
        /// sends the handshake from CreateHandshake, and takes the reply as valid only when its
        /// Result equals a fresh CreateToken() and its device id equals _deviceId. The trafo
        /// parameter is not read.
        /// </summary>
        private async Task<bool> Auth(bool trafo)
        {
            string[]? ipAddress = GetIP();
            if (ipAddress != null && ipAddress.Length > 0)
            {
                var sequence = string.Join(".", _url.Split(".").Take(3).ToArray());
                string ipAddressFound = ipAddress.FirstOrDefault(x => x.Contains(sequence));
                if (!string.IsNullOrEmpty(ipAddressFound))
                {
                    bool? authificated;
                    byte[] message = CreateHandshake(_url, ipAddressFound, "CreateHandshake", _deviceId, _resseller.CreateToken());
                    authificated = null;
                    // Waits a fixed two seconds after the server's question before sending the
                    // handshake.
                    await Task.Delay(2000);
                    try
                    {
                        // ContinueWith takes an async lambda, so awaiting it ends when the
                        // callback reaches its first await; the real result arrives later through
                        // authificated, which is polled below.
                        await _socket.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Text, true, _source.Token).ContinueWith(async e =>
                        {
                            // Every path in the callback sets authificated, so the polling loop
                            // ends unless _source is cancelled first.
                            if (_socket.State == WebSocketState.Open)
                            {
                                byte[]? receiveMessage = await ReceiveMessage();
                                if (receiveMessage != null && receiveMessage.Length > 0)
                                {
                                    HandshakeAnswer? el = GetAnswer(receiveMessage);
                                    if (el != null)
                                    {
                                        // Both checks use the values from before the reply; the
                                        // device id is replaced afterwards even when the checks
                                        // fail.
                                        authificated = _resseller.CreateToken() == el.AnswerMessage && _deviceId == el.DeviceId;
                                        _deviceId = el.DeviceId;
                                    }
                                    else
                                    {
                                        authificated = false;
                                    }
                                }
                                else
                                {
                                    authificated = false;
                                }
                            }
                            else
                            {
                                authificated = false;
                            }
                        });
                        // Polls every 10 ms. The _source read here is the unlimited one set by
                        // ReceiveSocketAnswer, so only a cancel from elsewhere, such as Stop, ends
                        // the wait without a result.
                        while (authificated == null && !_source.Token.IsCancellationRequested)
                        {
                            await Task.Delay(10);
                        }
                        // Success gives the next phase a fresh, uncancelled source.
                        if (authificated != null && authificated.Value)
                        {
                            _source = new CancellationTokenSource();
                        }

                        if (authificated == null)
                        {
                            return false;
                        }
                        return authificated.Value;
                    }
                    catch
                    {
                        return false;
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Checks a handshake reply line by line and returns null on the first mismatch. After the
        /// request line and the Connection line, exactly eight lines must follow: TimeStamp,
        /// Sec-WebSocket-Key (a non-empty Guid), Key2 and Key3 (which must equal the reseller and
        /// mandant ids), Result (non-empty), Origin (an IP), an unchecked seventh line, and
        /// Sec-WebSocket-Location (an IP).
        /// </summary>
        private HandshakeAnswer? GetAnswer(byte[] message)
        {
            HandshakeAnswer answer = new HandshakeAnswer();
            var helper = System.Text.Encoding.UTF8.GetString(message);
            // The reply must contain the same request and Connection lines that CreateHandshake
            // writes.
            if (!string.IsNullOrEmpty(helper) && helper.Contains("GET / m4aremote HTTP / 1.1") && helper.Contains("Connection: Upgrade"))
            {
                string[]? answerSplited = System.Text.Encoding.UTF8.GetString(message).Split("\r\n").Skip(2).ToArray();
                if (answerSplited.Length == 8)
                {
                    // Only the header name is checked; the TimeStamp value is ignored and the
                    // local current time is stored.
                    if (answerSplited[0].Contains("TimeStamp: "))
                    {
                        answer.TimeStamp = DateTime.Now;
                    }
                    else
                    {
                        return null;
                    }

                    if (answerSplited[1].Contains("Sec-WebSocket-Key: "))
                    {
                        if (Guid.TryParse(answerSplited[1].Replace("Sec-WebSocket-Key: ", ""), out Guid fromDevice) && fromDevice != Guid.Empty)
                        {
                            answer.DeviceId = fromDevice;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }

                    if (answerSplited[2].Contains("Sec-WebSocket-Key2: "))
                    {
                        // An empty Guid or one that differs from the reseller object's id rejects
                        // the reply, just like text that is not a Guid.
                        if (!Guid.TryParse(answerSplited[2].Replace("Sec-WebSocket-Key2: ", ""), out Guid ressellerId) || ressellerId == Guid.Empty || ressellerId != _resseller.RessellerId)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }

                    if (answerSplited[3].Contains("Sec-WebSocket-Key3: "))
                    {
                        if (!Guid.TryParse(answerSplited[3].Replace("Sec-WebSocket-Key3: ", ""), out Guid mandantId) || mandantId == Guid.Empty || mandantId != _resseller.MandantId)
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }

                    if (answerSplited[4].Contains("Result: "))
                    {
                        answer.AnswerMessage = answerSplited[4].Replace("Result: ", "");
                        if (string.IsNullOrEmpty(answer.AnswerMessage))
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }

                    if (answerSplited[5].Contains("Origin: "))
                    {
                        answer.Host = answerSplited[5].Replace("Origin: ", "");
                        // Origin and Location must both parse as IP addresses of either family;
                        // the parsed values are not kept, only the strings.
                        if (!IPAddress.TryParse(answer.Host, out IPAddress? ip))
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }

                    if (answerSplited[7].Contains("Sec-WebSocket-Location: "))
                    {
                        answer.Url = answerSplited[7].Replace("Sec-WebSocket-Location: ", "");
                        if (!IPAddress.TryParse(answer.Url, out IPAddress? url))
                        {
                            return null;
                        }

                        return answer;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Collects the frames of one WebSocket message into a single array. It returns null when a
        /// receive throws, including cancellation through _source, so callers see a failure as a
        /// missing message.
        /// </summary>
        private async Task<byte[]?> ReceiveMessage()
        {
            ArraySegment<byte> buffer = new ArraySegment<byte>(new byte[8192]);
            WebSocketReceiveResult? result = null;
            using (var memoryStream = new MemoryStream())
            {
                do
                {
                    try
                    {
                        result = await _socket.ReceiveAsync(buffer, _source.Token);
                        memoryStream.Write(buffer.Array, buffer.Offset, result.Count);
                    }
                    catch (Exception)
                    {
                        // After an exception the loop ends with the last result, or with none; the
                        // check below then returns null unless a complete message had already been
                        // read.
                        break;
                    }
                }
                while (!result.EndOfMessage);

                if (result != null && result.EndOfMessage)
                {
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    return memoryStream.ToArray();
                }
                return null;
            }
        }

        /// <summary>
        /// Waits up to two minutes for the server's first message by making a two-minute source the
        /// shared _source, so ReceiveMessage is bounded by it. It returns the default pair, false
        /// with a null string, on timeout, an empty message, a parse error or a token mismatch.
        /// </summary>
        private async Task<KeyValuePair<bool, string>> ReceiveSocketAnswer(string url)
        {
            CancellationTokenSource tokenSource = new CancellationTokenSource();
            tokenSource.CancelAfter(new TimeSpan(0, 2, 0));
            _source = tokenSource;

            var buffer = await ReceiveMessage();

            // Checks its own timeout source, so a timeout is reported here even though _source is
            // replaced on the paths below.
            if (tokenSource.IsCancellationRequested || buffer == null || buffer.Length <= 0)
            {
                return new KeyValuePair<bool, string>();
            }
            else
            {
                StandartKey? standartAnswer = null;

                try
                {
                    standartAnswer = GetAuthQuestion(buffer);
                }
                catch (Exception)
                {
                    return new KeyValuePair<bool, string>();
                }

                // After a message arrives, the two-minute limit is dropped so later phases are not
                // cut off by it.
                _source = new CancellationTokenSource();

                // The Sec-WebSocket-Key of the question must equal the token from CreateToken(),
                // compared as plain strings.
                if (standartAnswer != null && standartAnswer.Key == _resseller.CreateToken())
                {
                    // Key is inverted: a question with Key1 true gives false here, which lets
                    // Authotificate go on to Auth unless an other IP address is present.
                    return new KeyValuePair<bool, string>(!standartAnswer.CanConnectCommand, standartAnswer.OtherIpAddress);
                }
                else
                {
                    return new KeyValuePair<bool, string>();
                }
            }
        }

        /// <summary>
        /// Parses the server's question. Lines are split on CRLF, the first three are skipped, and
        /// the rest are read by position. Problems are collected into one message and thrown
        /// together, which ReceiveSocketAnswer turns into its default answer. Fewer than nine
        /// lines, or text that is empty after decoding, gives null instead.
        /// </summary>
        public static StandartKey? GetAuthQuestion(byte[] message)
        {
            string? helper = null;
            try
            {
                helper = System.Text.Encoding.UTF8.GetString(message);
            }
            catch (Exception)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(helper))
            {
                int correctr = 0;
                string[] helper2 = helper.Split("\r\n");
                // More than eight lines are needed so that the positions read below, up to index 5
                // after the skip, exist.
                if (helper2.Length > 8)
                {
                    StandartKey standardKey = new StandartKey();
                    string error = "";
                    helper2 = helper2.Skip(3).ToArray();
                    if (helper2[0].Contains("Sec-WebSocket-Key: "))
                    {
                        standardKey.Key = helper2[0].Replace("Sec-WebSocket-Key: ", "");
                        if (string.IsNullOrEmpty(standardKey.Key))
                        {
                            error += "Key not found";
                        }
                    }

                    // When Key1 parses as true, an extra Key2 line carrying the other IP address
                    // follows, and correctr shifts the later positions by one. Example: with Key1
                    // true, Origin is read at index 3 and Location at 5; otherwise at 2 and 4.
                    if (helper2[1].Contains("Sec-WebSocket-Key1: "))
                    {
                        if (bool.TryParse(helper2[1].Replace("Sec-WebSocket-Key1: ", ""), out bool canConnectCommand))
                        {
                            if (canConnectCommand == true)
                            {
                                standardKey.CanConnectCommand = true;
                                if (helper2[2].Contains("Sec-WebSocket-Key2: "))
                                {
                                    correctr++;
                                    standardKey.OtherIpAddress = helper2[2].Replace("Sec-WebSocket-Key2: ", "");
                                    // An empty other address is allowed; a non-empty one must
                                    // parse as an IPv4 address.
                                    if (standardKey.OtherIpAddress != "" && (!IPAddress.TryParse(standardKey.OtherIpAddress, out IPAddress? work) || work.AddressFamily != AddressFamily.InterNetwork))
                                    {
                                        error += " ip empty";
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        error += "Key not found";
                    }

                    if (helper2[2 + correctr].Contains("Origin: ws://"))
                    {
                        standardKey.Url = helper2[2 + correctr].Replace("Origin: ws://", "").Replace("/", "");
                        if (!IPAddress.TryParse(standardKey.Url, out IPAddress? work) || work.AddressFamily != AddressFamily.InterNetwork)
                        {
                            error += " url empty";
                        }
                    }
                    else
                    {
                        error += " url null";
                    }

                    if (helper2[4 + correctr].Contains("Sec-WebSocket-Location: "))
                    {
                        standardKey.Host = helper2[4 + correctr].Replace("Sec-WebSocket-Location: ", "");
                        if (!IPAddress.TryParse(standardKey.Host, out IPAddress? work) || work.AddressFamily != AddressFamily.InterNetwork)
                        {
                            error += " host empty";
                        }
                    }
                    else
                    {
                        error += " host null";
                    }

                    // All failures are reported in one exception; the text of the message is the
                    // only place the individual problems appear.
                    if (error != "")
                    {
                        throw new Exception(error);
                    }
                    else
                    {
                        return standardKey;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        private async Task<bool> Connect()
        {
            string wsAddString = "ws";
            CancellationTokenSource startCheck = new CancellationTokenSource();
            if (_port == 443)
            {
                wsAddString += "s";
                List<X509Certificate> certs = GetCertificates();
                if (certs == null || certs.Count == 0)
                {
                    return false;
                }

                foreach (X509Certificate c in certs)
                {
                    _socket.Options.ClientCertificates.Add(c);
                }
            }

            // One minute covers both ConnectAsync and the wait below, because the timer starts
            // before the connect call.
            startCheck.CancelAfter(new TimeSpan(0, 1, 0));

            try
            {
                await _socket.ConnectAsync(new Uri(wsAddString + "://" + _url + ":" + _port + "/"), startCheck.Token);
            }
            catch
            {
                return false;
            }

            // Polls every 10 ms in case the socket is not yet open when ConnectAsync returns; the
            // result is only whether it ended up Open.
            while (_socket.State != WebSocketState.Open && !startCheck.Token.IsCancellationRequested)
            {
                await Task.Delay(10);
            }

            return _socket.State == WebSocketState.Open;
        }

        private List<X509Certificate> GetCertificates()
        {
            return null;
        }

        /// <summary>
        /// Cancels the shared _source, which ends the receive loop and any pending send or receive
        /// that uses it, then closes the socket if it is still connecting or open. It returns null
        /// when the cancel throws, false when closing an open socket fails, and true otherwise.
        /// </summary>
        public async Task<bool?> Stop(string closing)
        {
            CancellationTokenSource cancellation = new CancellationTokenSource();
            try
            {
                _source.Cancel();
            }
            catch
            {
                return null;
            }
            // A short pause gives the cancelled operations a moment to finish before the socket
            // state is read.
            await Task.Delay(40);
            switch (_socket.State)
            {
                // A failed close of a connecting socket still counts as stopped.
                case WebSocketState.Connecting:
                    try
                    {
                        await _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, closing, cancellation.Token);
                        return true;
                    }
                    catch
                    {
                        return true;
                    }
                case WebSocketState.Open:
                    try
                    {
                        await _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, closing, cancellation.Token);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                // Closed, aborted and other states need no close call and count as stopped.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Adds a four-byte length that counts the prefix and the payload, in the machine's byte
        /// order, and sends the result as one text message. Example: {3, 0} becomes a total length
        /// of 6. It returns false without sending when the socket is not open, and false when the
        /// send throws.
        /// </summary>
        public async Task<bool> Send(byte[] data)
        {
            byte[] resultArr = new byte[data.Length + 4];
            Buffer.BlockCopy(BitConverter.GetBytes(data.Length + 4), 0, resultArr, 0, 4);
            Buffer.BlockCopy(data, 0, resultArr, 4, data.Length);
            if (_socket.State == WebSocketState.Open)
            {
                try
                {
                    await _socket.SendAsync(new ArraySegment<byte>(resultArr), WebSocketMessageType.Text, true, _source.Token);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Same framing as Send, but sent as a binary message, which the receive loop raises as
        /// ReceivedClipboard.
        /// </summary>
        public async Task<bool> SendClipBoard(byte[] data)
        {
            byte[] resultArr = new byte[data.Length + 4];
            Buffer.BlockCopy(BitConverter.GetBytes(data.Length + 4), 0, resultArr, 0, 4);
            Buffer.BlockCopy(data, 0, resultArr, 4, data.Length);
            if (_socket.State == WebSocketState.Open)
            {
                try
                {

                    await _socket.SendAsync(new ArraySegment<byte>(resultArr), WebSocketMessageType.Binary, true, _source.Token);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Collects the IPv4 addresses of every network adapter that is up, is of type Ethernet and
        /// has no "Hyper" in its description. It returns null only when the adapters cannot be
        /// listed, and an empty array when none qualify.
        /// </summary>
        private string[]? GetIP()
        {
            NetworkInterface[]? networkCards = null;
            try
            {
                networkCards = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch
            {
                return null;
            }
            if (networkCards != null)
            {
                networkCards = networkCards.Where(y => y.OperationalStatus == OperationalStatus.Up && y.NetworkInterfaceType == NetworkInterfaceType.Ethernet).ToArray();
                List<string> ips = new List<string>();
                // An adapter whose properties cannot be read is skipped rather than ending the
                // whole lookup.
                foreach (NetworkInterface networkCard in networkCards.Where(y => !y.Description.Contains("Hyper")))
                {
                    IPInterfaceProperties? ip = null;
                    try
                    {
                        ip = networkCard.GetIPProperties();
                    }
                    catch
                    {
                        continue;
                    }
                    if (ip != null)
                    {
                        List<string>? ipAddresses = ip.UnicastAddresses.Where(y => y.Address.AddressFamily == AddressFamily.InterNetwork).Select(y => y.Address.ToString()).ToList();
                        if (ipAddresses != null && ipAddresses.Count > 0)
                        {
                            ips.AddRange(ipAddresses);
                        }
                    }
                }
                return ips.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Builds the handshake text: header names are keys, values are appended, and every entry
        /// ends with CRLF. The device id goes under Sec-WebSocket-Key, the local address under
        /// Key1, the token v2 under Key2, and the url under both Origin and Location. The v1
        /// parameter is not used.
        /// </summary>
        private byte[] CreateHandshake(string url, string ipAddressFound, string v1, Guid deviceId, string v2)
        {
            // The comparer ignores case, so two header names that differ only in case would make
            // Add throw.
            Dictionary<string, string> converted = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            string result = "";
            converted.Add("GET / m4aremote HTTP / 1.1", "");
            converted.Add("Connection: Upgrade", "");
            converted.Add("TimeStamp: ", DateTime.UtcNow.ToString("dd.MM.yyyy hh:mm:ss:ffff"));
            converted.Add("Sec-WebSocket-Key: ", deviceId.ToString());
            converted.Add("Sec-WebSocket-Key1: ", ipAddressFound.ToString());
            converted.Add("Sec-WebSocket-Key2: ", v2);
            converted.Add("Origin: ", url);
            converted.Add("Sec-WebSocket-Protocol: ", "remote");
            converted.Add("Sec-WebSocket-Location: ", url);
            foreach (KeyValuePair<string, string> helper in converted)
            {
                result += helper.Key + helper.Value + "\r\n";
            }
            return System.Text.Encoding.UTF8.GetBytes(result);
        }
    }
}
