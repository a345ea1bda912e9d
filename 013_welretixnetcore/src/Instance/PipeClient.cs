/*
 * Connects a named pipe client on the local machine. It then runs a read loop and a write loop as
 * background tasks that share one cancellation source. Callers queue text with AddMessage, and the
 * write loop drains that queue. The read loop hands each block of text it reads to TryManage on
 * its own task. If the pipe drops, the read loop tries to reconnect. When a write fails or a
 * reconnect fails, ServerBroken is raised. StopClient clears the queue, cancels the shared source,
 * waits briefly, then closes and disposes the stream.
 */
using System.Collections.Concurrent;
using System.IO.Pipes;

using Microsoft.Extensions.Logging;

using welreTix.netcore;
using welreTix.netcore.Data.RemoteObjects;


using Newtonsoft.Json;



namespace welreTix.netcore.Instance
{
    internal class PipeClient
    {
        bool __isForRemote=false;
        private string Name { get; set; }

        private NamedPipeClientStream client;
        ConcurrentQueue<string> messageQueue = new ConcurrentQueue<string>();
        CancellationTokenSource _src = new CancellationTokenSource();
        internal event EventHandler<string> ServerBroken;

        /// <summary>
        /// Returns true only when the connect finishes and the stream reports connected, and only
        /// then are the loops started. Any exception, including the 30-second timeout, is logged
        /// and gives false.
        /// </summary>
        internal async Task<bool> InitClient(string pipe, bool isFromRemote=false)
        {
            try
            {
                client = new NamedPipeClientStream(".", pipe, PipeDirection.InOut);
                // A linked source bounds only the connect to 30 seconds, so the read and write
                // loops keep running once the connect has succeeded.
                using (var connectSrc = CancellationTokenSource.CreateLinkedTokenSource(_src.Token))
                {
                    connectSrc.CancelAfter(new TimeSpan(0, 0, 30));
                    await client.ConnectAsync(connectSrc.Token);
                }
            }
            catch (Exception ex) { GlobalData.logger.LogError(" pipeclient connect ex:" + ex.Message); return false; }
            if (client != null && client.IsConnected)
            {
                AddTasks();
                return true;
            }
            else
                return false;
        }

        private void AddTasks()
        {
            // The async lambdas are started and not awaited, so each loop runs until the shared
            // source is cancelled or it returns on error. The token only stops a loop from
            // starting if the source is already cancelled.
            Task.Factory.StartNew(async () => {await StartRead();  }, _src.Token);
            Task.Factory.StartNew(async () => { await StartWrite();  }, _src.Token);
        }

        private async Task StartWrite()
        {
            using (var writer = new StreamWriter(client))
            {
                while (!_src.Token.IsCancellationRequested)
                {
                    // The inner loop drains the queue while the pipe is usable. The outer loop
                    // then sleeps 100 ms between passes, so a new message waits at most about that
                    // long.
                    while (messageQueue.Count > 0 && client.IsConnected && client.CanRead && client.CanWrite && !_src.Token.IsCancellationRequested)
                    {
                        if (client.IsConnected && client.CanRead && client.CanWrite)
                        {
                            if (messageQueue.TryDequeue(out var item))
                            {
                                try
                                {
                                    writer.Write(item);
                                    writer.Flush();
                               
                                    // Blocks until the server end has read every byte written, so
                                    // messages go out one at a time.
                                    client.WaitForPipeDrain();
                                }
                                catch (Exception ex)
                                {
                                    // A failed write raises ServerBroken and cancels the shared
                                    // source. That also ends the read loop at its next check.
                                    GlobalData.logger.LogError("pipe cant read " + Name + "ex:" + ex.Message);
                                    ServerBroken?.Invoke(null, null);
                                    _src.Cancel();

                                    return;
                                }
                            }
                        }
                    }
                    await Task.Delay(100);
                }
            }
        }

        private async Task StartRead()
        {
            using (var reader = new StreamReader(client))
            {
                while (!_src.IsCancellationRequested)
                {

                    if (client.CanRead && client.IsConnected)
                    {
                        // ReadToEnd returns only when the stream reaches its end. Each dispatched
                        // string is everything read up to that point.
                        var read = reader.ReadToEnd();

                        Task.Factory.StartNew(() =>
                        {
                            TryManage(read);
                        });
                    }
                    else
                    {
                        // If the pipe is connected but not readable, the loop just waits. If it is
                        // disconnected, it tries to reconnect.
                        if (client.IsConnected)
                        {
                            await Task.Delay(100);
                        }
                        else
                        {
                            // The reconnect alone is bounded to 30 seconds. If the shared source
                            // has already been cancelled, ConnectAsync fails at once and the client
                            // reports itself broken.
                            try
                            {
                                await client.ConnectAsync(30000, _src.Token);
                            }
                            catch (Exception ex)
                            {
                                GlobalData.logger.LogError("pipe closed " + Name + "ex:" + ex.Message);
                                ServerBroken?.Invoke(null, Name);
                                return;
                            }
                            if (!client.IsConnected)
                            {
                                GlobalData.logger.LogError("pipe client " + Name + " closed");
                                ServerBroken?.Invoke(null, Name);
                                return;
                            }
                        }
                        // A short pause before the next pass, so a readable-but-empty state does
                        // not spin.
                        await Task.Delay(10);
                    }
                }
            }
        }

        internal void AddMessage(string message)
        {
            messageQueue.Enqueue(message);
        }

        internal async Task StopClient()
        {
            // Queued messages are dropped first. Cancelling then ends both loops, and the 200 ms
            // delay gives them a chance to leave before the stream they use is closed. Close or
            // Dispose errors are only logged.
            messageQueue.Clear();
            _src.Cancel();
            await Task.Delay(200);
            try
            {
                client.Close();
                GlobalData.logger.LogInformation("pipe client closed");
                client.Dispose();
                GlobalData.logger.LogInformation("pipe client disposed");
            }
            catch(Exception ex)
            {
                GlobalData.logger.LogError("Stop pipe client ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Null or empty text is ignored. Otherwise the text is parsed as a TcpEventClass, and a
        /// parse error is logged. Each of the three listed event kinds only breaks, and other kinds
        /// match no case.
        /// </summary>
        private void TryManage(string? read)
        {
            if (!string.IsNullOrEmpty(read))
            {
                TcpEventClass thisEvent = null;
                try
                {
                    thisEvent = JsonConvert.DeserializeObject<TcpEventClass>(read);
                    
                }
                catch(Exception ex)
                {
                    GlobalData.logger.LogError(ex.Message);
                }
                switch (thisEvent.TcpEnum)
                {
                    case RemoteEnums.TcpEventEnum.CreatedGatewayRoom:
                        break;

                    case RemoteEnums.TcpEventEnum.LoggedOn:

                        break;

                    case RemoteEnums.TcpEventEnum.LoggedOff:
                        break;
                }
            }
        }
    }
}
