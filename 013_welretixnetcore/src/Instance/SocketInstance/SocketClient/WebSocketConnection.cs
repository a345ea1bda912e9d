/*
 * Keeps a client WebSocket to another device. It connects, runs an authentication handshake, can
 * exchange a device record, sends periodic pings that carry pending events, and runs a closing
 * handshake. Each handshake or ping sends a text frame and then reads one reply in a continuation
 * through ReceiveMessage. The continuation sets a nullable flag, which the calling method polls
 * every 10 ms. The shared counter _pooled tracks bad or missing replies; when it reaches 10, Stop
 * asks the peer to end the session and then cancels the shared token source. ClientConnect comes
 * first, because every later method sends and receives on the same socket.
 */
using welreTix.netcore.Data;
using welreTix.netcore.Instance.SocketInstance.SocketClient.HandshakeVarification;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Net.WebSockets;
using System.Text;
using welreTix.netcore.Data.RemoteObjects.Signalling.DeviceEvent;
namespace welreTix.netcore.Instance.SocketInstance.SocketClient
{
    /// <summary>
    /// Wraps one outgoing connection, identified by the remote URI, this side's address and the
    /// remote device id.
    /// </summary>
    public class WebSocketConnection
    {
        /// <summary>
        /// Device record returned by the peer during Accept; the background receive sets it, and
        /// Accept polls it for non-null.
        /// </summary>
        private DeviceDto device;
        private ClientWebSocket _clientWebSocket;
        /// <summary>
        /// Captured once from _tokenSource in the constructor and passed to every send and receive,
        /// so cancelling the source aborts pending socket calls on this connection.
        /// </summary>
        private CancellationToken _token;
        private CancellationTokenSource _tokenSource;
        private Uri _connectionUri;
        private string _connectionString;
        /// <summary>
        /// This side's address; it is sent in handshakes and must match the Host of the accept
        /// answer and the Url of every pong.
        /// </summary>
        private string _ownUri;
        private Guid _deviceId;
        /// <summary>
        /// Set while a stop is running, or when an empty ping reply finds the socket no longer
        /// open. Once set, later empty replies only mark the ping as failed, without logging again.
        /// Stop clears it when the closing handshake does not succeed.
        /// </summary>
        private bool _onClose = false;
        /// <summary>
        /// Failure counter shared by all ping continuations; a valid pong resets it to 0, and any
        /// path that sees it at 10 or more calls Stop.
        /// </summary>
        private int _pooled = 0;

        public event EventHandler Closed;


        /// <summary>
        /// Keeps the caller's token source so Stop and Accept can cancel it; the token used for
        /// socket calls is read from it once, here.
        /// </summary>
        public WebSocketConnection(Uri connection, CancellationTokenSource token, string ownUri,Guid deviceId)
        {
            _tokenSource = token;
            _token=_tokenSource.Token;
            _connectionUri = connection;
            _ownUri = ownUri;
            _deviceId = deviceId;
        }

        /// <summary>
        /// Sets a 30-second keep-alive, which has to happen before ConnectAsync, and then connects.
        /// Returns false if the connect throws, after logging the message, or if the socket is not
        /// Open afterwards.
        /// </summary>
        public async Task<bool> ClientConnect()
        {
            _clientWebSocket.Options.KeepAliveInterval = TimeSpan.FromSeconds(30);

            try
            {
                await _clientWebSocket.ConnectAsync(_connectionUri, _token);
            }catch(Exception e) 
            {
                GlobalData.logger.LogError($"WebSocketConnection try to connecrt {_connectionUri.AbsoluteUri} ex:", e.Message);
                return false;
            }
       
            // Success is reported only when the socket actually ended up Open.
            if (_clientWebSocket.State == WebSocketState.Open)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends an "AcceptToConnect" handshake whose token comes from
        /// CreateToken(GlobalData.DeviceId, _deviceId), then reads one reply. When that succeeds
        /// and GlobalData.NewDeivice is set, it also sends that record and waits for the peer's
        /// device record; the result is true only if the record arrives.
        /// </summary>
        public async Task<bool> Accept()
        {
            // null means the reply continuation has not finished yet; true or false is its
            // verdict.
            bool? accepted = null;
            // ContinueWith with an async lambda returns a task that finishes at the lambda's first
            // await, so this await does not wait for the reply; the loop below does.
            await _clientWebSocket.SendAsync(
                  AuthHeader.CreateHandshake(_connectionUri.Host, _ownUri, _deviceId,
                      "AcceptToConnect", GlobalData.DeviceId,
                      CreateToken(GlobalData.DeviceId, _deviceId)),

                  WebSocketMessageType.Text, true, _token)
                      .ContinueWith(async a =>
                      {

                          var message = await ReceiveMessage();
                          if (message != null)
                          {
                              var answer = AuthHeader.GetAnswer(message);
                              if (answer != null)
                              {
                                  // All four fields must match: for example, an answer of "Ok"
                                  // with a different DeviceId, or with Url not equal to the host
                                  // of _connectionUri, is rejected.
                                  if (answer.DeviceId == _deviceId
                                      && answer.AnswerMessage == "Ok"
                                      && answer.Host == _ownUri
                                      && answer.Url == _connectionUri.Host)
                                  {
                                      accepted = true;
                                  }
                                  else
                                  {
                                      accepted = false;

                                  }
                              }
                              else
                              {
                                  // Covers a reply that AuthHeader.GetAnswer could not turn into
                                  // an answer.
                                  accepted = false;

                              }
                          }
                          else
                          {
                              // ReceiveMessage returns null when a receive throws, so a socket
                              // error ends the handshake as not accepted.
                              accepted = false;
                          }

                          return;
                      });

            // There is no timeout here; the loop ends once the continuation assigns true or false.
            while (accepted == null)
            {
                await Task.Delay(10);
            }

            // The device exchange only runs after an accepted handshake and only when this side
            // has a record to send.
            if (accepted == true && GlobalData.NewDeivice != null)
            { 
                int count = 0;  
    
                // Frame layout is one type byte of 8 followed by the UTF-8 JSON; for example, 200
                // bytes of JSON make a 201-byte binary frame.
                var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(GlobalData.NewDeivice));
                var sendValue = new byte[data.Length + 1];
                sendValue[0] = 8;
                Buffer.BlockCopy(data, 0, sendValue, 1, data.Length);
                await _clientWebSocket.SendAsync(sendValue, WebSocketMessageType.Binary, true, _token);

                // Reads one reply in the background. It keeps the reply only if it starts with the
                // same type byte 8, strips that byte and deserializes the rest. A deserialization
                // error is logged and leaves device null.
                var newTask = new Task(async () =>
                {
                    var message = await ReceiveMessage();
                    if (message != null && message.Length > 0)
                    {
                        // Replies that are empty or start with any other byte are ignored, so the
                        // wait loop below runs until its limit.
                        if (message[0] == 8)
                        {
                            var data = new byte[message.Length - 1];
                            Buffer.BlockCopy(message, 1, data, 0, data.Length);
                            try
                            {
                                device = JsonConvert.DeserializeObject<DeviceDto>(Encoding.UTF8.GetString(data));
                            }
                            catch(Exception e) 
                            { GlobalData.logger.LogError($"websocket client accept error" + e.Message);
                        }
                        
                        }

                    }
                    return;
                },_token);

                newTask.Start();
    
                // Checks once per second, at most 1000 times, so the peer has roughly 1000 seconds
                // (about 16.7 minutes) to answer.
                while (device == null && count < 1000)
                {
                    await Task.Delay(1000);
                    count++;
                }
               
                if (device != null)
                {
                    return true;
                }

                // When no record arrives, the whole token source is cancelled, which aborts every
                // pending send or receive that uses _token.
                _tokenSource.Cancel();
                return false;


            }

            // Without a record to exchange, the result is just the handshake verdict.
            return accepted.Value;
        }


        /// <summary>
        /// Runs until the given token is cancelled, while the sends themselves use _token. In each
        /// round, if GlobalData.InterimEvenst has entries, it sends one ping per event carrying
        /// that event's name and message and waits for each reply. Otherwise it sends one plain
        /// ping. Each round is followed by a 10-second pause.
        /// </summary>
        public async Task Ping(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                

                if(GlobalData.InterimEvenst.Count>0)
                {
                    foreach (EventWebSocketData eventData in GlobalData.InterimEvenst)
                    {

                        // Per-event verdict: null while the reply is pending, true for a valid
                        // pong, false for a failure.
                        bool? messageReceived = null;

                        int errorExit = 0;

                        try
                        {
                            // Each event is sent with session "ping"; the reply is parsed with
                            // AuthHeader.ParsePingPong and checked in the continuation.
                            await _clientWebSocket.SendAsync(
                                                   AuthHeader.CreatePing(_connectionString, _ownUri,
                                                  _deviceId,
                                                  GlobalData.DeviceId, "ping",eventData.EventName,eventData.EventMessage),
                                                  WebSocketMessageType.Text, true, _token)
                                                  .ContinueWith(async a =>
                                                  {
                                                      var message = await ReceiveMessage();
                                                      if (message != null && message.Length > 0)
                                                      {
                                                          var data = AuthHeader.ParsePingPong(message);
                                                          if (data != null)
                                                          {
                                                              DateTime timeNow = DateTime.Now;
                                                              // A pong counts only if both device ids, the "pong"
                                                              // session, the host and the url all match this
                                                              // connection.
                                                              if (
                                                                  data.DeviceId == GlobalData.DeviceId &&
                                                                   _deviceId == data.OwnDeviceId &&
                                                                   data.Session == "pong" &&
                                                                   data.Host == _connectionString &&
                                                                   _ownUri == data.Url)
                                                              {
                                                                  // The pong timestamp must be less than 40 seconds
                                                                  // older than the local clock; for example, a stamp
                                                                  // 45 s old counts as a failure. A stamp ahead of the
                                                                  // local clock gives a negative difference and
                                                                  // passes.
                                                                  if ((timeNow - data.TimeStamp).TotalSeconds < 40)
                                                                  {

                                                                      // A fresh, matching pong clears the failure count
                                                                      // before the threshold check below.
                                                                      _pooled = 0;
                                                                      messageReceived = true;
                                                                      if (!string.IsNullOrEmpty(data.EventMessage))
                                                                      {

                                                                          // Event text returned in a pong is logged, with the
                                                                          // error text appended when the pong carries one.
                                                                          GlobalData.logger.LogError($"Get pong subscribe {timeNow.ToString("dd.MM.yyyy hh:mm:ss:ffff")} ex:",
                                                                                          $"{data.EventMessage}" + (!string.IsNullOrEmpty(data.ErrorMessage) ? "error " + data.ErrorMessage : ""));

                                                                      }
                                                                  }
                                                                  else
                                                                  {
                                                                      _pooled += 1;
                                                                      messageReceived = false;

                                                                  }


                                                              }
                                                              else
                                                              {
                                                                  _pooled += 1;
                                                                  messageReceived = false;
                                                              }

                                                          }

                                                          // This check runs after every non-empty reply, valid
                                                          // or not. A valid pong resets the counter to 0 and
                                                          // this branch then raises it to 1; a rejected one
                                                          // adds 1 before this check and 1 more here.
                                                          if (_pooled >= 10)
                                                          {
                                                              await Stop();
                                                          }
                                                          else
                                                          {
                                                              _pooled += 1;
                                                          }
                                                      }
                                                      else
                                                      {
                                                          // An empty reply while the socket is closed is
                                                          // counted and logged only once, the first time;
                                                          // _onClose then suppresses repeats.
                                                          if (_clientWebSocket.State != WebSocketState.Open
                                                              && _onClose == false
                                                              && _pooled < 10)
                                                          {
                                                              _pooled += 1;
                                                              GlobalData.logger.LogError($"Make ping error ");
                                                              messageReceived = false;
                                                              _onClose = true;

                                                          }
                                                          else
                                                          if (_onClose)
                                                          {
                                                              messageReceived = false;
                                                          }

                                                          // Stop is called here whenever failures have reached
                                                          // 10, whichever branch above ran.
                                                          if (_pooled >= 10)
                                                          {
                                                              await Stop();
                                                          }
                                                      }

                                                      return;

                                                  });


                        }
                        catch
                        {
                            // Covers an exception thrown by SendAsync itself, such as a closed
                            // socket or a cancelled _token.
                            errorExit = 1;
                        }

                        if (errorExit == 1)
                        {
                            // Below 10 failures the event is skipped and the loop moves to the
                            // next one; at 10, Ping stops the connection and returns.
                            if (_pooled < 10)
                            {
                                
                                messageReceived = false;
                                _pooled += 1;
                                continue;

                            }
                            else
                            {
                                messageReceived = false;
                                await Stop();
                                return;
                            }
                        }



                        // Waits for this event's reply before sending the next one, and gives up
                        // only when the loop token is cancelled.
                        while (messageReceived == null && !token.IsCancellationRequested)
                        {
                            await Task.Delay(10);
                        }
                    }

                }
                else
                {
                    // Same exchange as the event path, but the ping carries no event name or
                    // message.
                    bool? messageReceived = null;

                    int errorExit = 0;

                    try
                    {

                        await _clientWebSocket.SendAsync(
                                          AuthHeader.CreatePing(_connectionString, _ownUri,
                                          _deviceId,
                                          GlobalData.DeviceId, "ping", null, null),
                             WebSocketMessageType.Text, true, _token)
                             .ContinueWith(async a =>
                             {
                                 var message = await ReceiveMessage();
                                 if (message != null && message.Length > 0)
                                 {
                                     var data = AuthHeader.ParsePingPong(message);
                                     if (data != null)
                                     {
                                         DateTime timeNow = DateTime.Now;
                                         if (
                                             data.DeviceId == GlobalData.DeviceId &&
                                               _deviceId == data.OwnDeviceId &&
                                               data.Session == "pong" &&
                                               data.Host == _connectionString &&
                                               _ownUri == data.Url)
                                         {
                                             // Same 40-second freshness limit as for event pings.
                                             if ((timeNow - data.TimeStamp).TotalSeconds < 40)
                                             {

                                                 _pooled = 0;
                                                 messageReceived = true;
                                                 if (!string.IsNullOrEmpty(data.EventMessage))
                                                 {

                                                     GlobalData.logger.LogError($"Get pong subscribe {timeNow.ToString("dd.MM.yyyy hh:mm:ss:ffff")} ex:",
                                                                     $"{data.EventMessage}" + (!string.IsNullOrEmpty(data.ErrorMessage) ? "error " + data.ErrorMessage : ""));

                                                 }
                                             }
                                             else
                                             {
                                                 _pooled += 1;
                                                 messageReceived = false;

                                             }


                                         }
                                         else
                                         {
                                             _pooled += 1;
                                             messageReceived = false;
                                         }

                                     }

                                     // As in the event path, every non-empty reply passes through
                                     // this threshold check or increment.
                                     if (_pooled >= 10)
                                     {
                                         await Stop();
                                     }
                                     else
                                     {
                                         _pooled += 1;
                                     }
                                 }
                                 else
                                 {
                                     if (_clientWebSocket.State != WebSocketState.Open
                                         && _onClose == false
                                         && _pooled < 10)
                                     {
                                         _pooled += 1;
                                         GlobalData.logger.LogError($"Make ping error ");
                                         messageReceived = false;
                                         _onClose = true;

                                     }
                                     else
                                     if (_onClose)
                                     {
                                         messageReceived = false;
                                     }

                                     if (_pooled >= 10)
                                     {
                                         await Stop();
                                     }
                                 }

                                 return;

                             });


                    }
                    catch
                    {
                        errorExit = 1;
                    }

                    // With fewer than 10 failures the flag is already false, so the wait below
                    // ends at once and the round goes on to the pause.
                    if (errorExit == 1)
                    {
                        if (_pooled < 10)
                        {

                            messageReceived = false;
                            _pooled += 1;

                        }
                        else
                        {
                            messageReceived = false;
                            await Stop();
                            return;
                        }
                    }



                    while (messageReceived == null && !token.IsCancellationRequested)
                    {
                        await Task.Delay(10);
                    }
                }

                // Pause between rounds; the pings for events inside one round go out back to back,
                // each after the previous reply.
                await Task.Delay(10000);
            }




        }
        /// <summary>
        /// Hashes a fixed prefix followed by both GUIDs in their default string form with SHA-512.
        /// BitConverter.ToString gives dash-separated uppercase hex; with the dashes removed, that
        /// is 128 hex characters. Argument order changes the token: Accept passes
        /// (GlobalData.DeviceId, _deviceId), while StopHandShake passes (_deviceId,
        /// GlobalData.DeviceId).
        /// </summary>
        private string CreateToken(Guid deviceId, Guid ownDeviceId)
        {
            var sha512 = new System.Security.Cryptography.SHA512Managed();
            return BitConverter.ToString(sha512.ComputeHash(Encoding.Default.GetBytes("TOKEN_SALT_PLACEHOLDER" + deviceId.ToString() + ownDeviceId.ToString()))).Replace("-", "");

        }

        /// <summary>
        /// Marks the connection as closing and runs the closing handshake. Only a confirmed stop
        /// cancels the token source and returns true, after a 500 ms pause. Otherwise _onClose is
        /// cleared, the token stays live, and Ping goes on.
        /// </summary>
        public async Task<bool> Stop()
        {
            _onClose = true;
            var stoped= await StopHandShake();
            if (stoped != null && stoped.Value == true)
            {
                try
                {

                    _tokenSource.Cancel();
                    await Task.Delay(500);
                    return true;
                }
                catch
                {
                    _onClose = false;
                    return false;
                }

            }
            else
            {
                _onClose = false;
                return false;
            }

        }
        /// <summary>
        /// Returns true at once when the socket is not Open, and null when sending the request
        /// throws. Otherwise it sends "EndSessionBegin" with role "gateway" and waits for the
        /// continuation's verdict.
        /// </summary>
        private async Task<bool?> StopHandShake()
        {
            bool? isStopped = null;
            int countError = 0;
            if (_clientWebSocket.State == WebSocketState.Open)
            {
                var stopRequst = AuthHeader.Create(_connectionString, _ownUri,
                 CreateToken(_deviceId, GlobalData.DeviceId), _deviceId,
                    GlobalData.DeviceId, "EndSessionBegin", "gateway");

                try
                {

                    await _clientWebSocket.SendAsync(stopRequst,
                        WebSocketMessageType.Text, true, _token)
                        .ContinueWith(async a =>
                        {
                            // If the socket is still open, the reply decides. Session "stopped"
                            // gives true. Any other parsed session gives false, logging the event
                            // text if there is any. An unparseable reply makes it wait for the
                            // socket to close, and an empty reply gives false.
                            if (_clientWebSocket.State == WebSocketState.Open)
                            {
                                var message = await ReceiveMessage();
                                if (message != null && message.Length > 0)
                                {
                                     

                                    var data = AuthHeader.ParsePingPong(message);
                                    if (data != null)
                                    {


                                        if (data.Session == "stopped")
                                        {
                                            isStopped = true;
                                        }
                                        else
                                        {
                                            isStopped = false;

                                            if (!string.IsNullOrEmpty(data.EventMessage))
                                            {
                                                GlobalData.logger.LogError($"stop session:" + data.Session + " event :" + data.EventMessage + (!string.IsNullOrEmpty(data.ErrorMessage) ? "error:" + data.ErrorMessage : ""));

                                            }
                                        }
                                    }
                                    else
                                    {

                                        // Waits up to 100 checks 10 ms apart, about one second,
                                        // for the socket to leave Open or None; it counts as
                                        // stopped only if that happened in time.
                                        countError = 0;
                                        while ((_clientWebSocket.State == WebSocketState.Open ||
                                        _clientWebSocket.State == WebSocketState.None) && countError < 100)
                                        {
                                            await Task.Delay(10);
                                            countError++;
                                        }
                                        isStopped = countError < 100;
                                    }
                                }
                                else
                                {
                                    isStopped = false;
                                }

                            }
                            else
                            {
                                // If the socket is already not Open when the continuation runs, it
                                // waits up to about one second for it to leave None or Connecting,
                                // and treats leaving in time as stopped.
                                countError = 0;
                                while ((_clientWebSocket.State == WebSocketState.None ||
                                    _clientWebSocket.State == WebSocketState.Connecting) && countError < 100)
                                {
                                    countError++;
                                    await Task.Delay(10);

                                }
                                if (countError >= 100)
                                {
                                    isStopped = false;
                                }
                                else
                                {
                                    isStopped = true;
                                }

                            }
                            return;
                        });

                }
                catch
                {

                    return null;
                }


                // Polls until the continuation decides or _token is cancelled; a cancellation
                // before a verdict leaves the flag null.
                while (isStopped == null && !_token.IsCancellationRequested)
                {
                    await Task.Delay(10);
                }



                // A null or false verdict both become false here, so only an explicit "stopped" or
                // a confirmed close returns true.
                return isStopped.HasValue && isStopped.Value ? true : false;
            }
            else
            {
                return true;

            }


        }

        /// <summary>
        /// Reads frames through an 8 KB buffer and appends each one to a memory stream until
        /// EndOfMessage; for example, a 20,000-byte message needs at least three reads. Any
        /// exception is logged and gives null. A close frame ends with EndOfMessage and zero bytes,
        /// which gives an empty array.
        /// </summary>
        private async Task<byte[]?> ReceiveMessage()
        {
            ArraySegment<byte> _recieveBuffer = new ArraySegment<byte>(new byte[8192]);
            WebSocketReceiveResult recieveResult=null;

            using (var _ms = new MemoryStream()) 
            {                  
                do { 
                
                
                    try
                    {
                        recieveResult 
                            = await _clientWebSocket.ReceiveAsync(_recieveBuffer, _token);

                        _ms.Write(_recieveBuffer.Array, _recieveBuffer.Offset, recieveResult.Count);
                    }
                    catch(Exception e)
                    {
                        GlobalData.logger.LogError($"Receive message from websocket data ex:"+e.Message);
                        // break skips the while condition, so a failure on the first read leaves
                        // recieveResult null, and a later failure leaves a partial result without
                        // EndOfMessage. In both cases the check below returns null.
                        break;
                    }
                   
                }
                while (!recieveResult.EndOfMessage);

                if (recieveResult != null && recieveResult.EndOfMessage)
                {
                    _ms.Seek(0, SeekOrigin.Begin);
                    return _ms.ToArray();
                }
                else
                {
                    return null;
                }

            }

        }

    }
}
