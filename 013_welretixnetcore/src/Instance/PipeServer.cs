/*
 * Hosts one named-pipe server endpoint. InitPipe creates the server stream and starts an
 * asynchronous wait for a client. When that wait completes, a reader loop and a writer loop start
 * on background tasks. The reader raises SendingMessage with whatever text arrives, tagged with
 * NAme. The writer drains the Queue that AddMessage fills and reports drain failures through
 * BrokenClient. StopPipe clears the queue, cancels both loops through the shared _source token,
 * and tears down the stream if a client is still connected.
 */
using Microsoft.Extensions.Logging;
using welreTix.netcore;
using System.IO.Pipes;

namespace welreTix.netcore.Instance
{
    internal class PipeServer
    {
        private NamedPipeServerStream pipeClient;

        internal event EventHandler<SendingMessage> SendingMessage;
        internal event EventHandler<string> BrokenClient;

        internal Queue<string> Queue = new Queue<string>();

        public string NAme { get; set; }
        private CancellationTokenSource _source = new CancellationTokenSource();

        internal bool InitPipe(string name)
        {
            NAme = name;
            try
            {
                // The 5 is the maximum number of server instances allowed for this pipe name.
                pipeClient = new NamedPipeServerStream(name, PipeDirection.InOut, 5);
                // Returns at once; Readed runs on a thread-pool thread when the connection wait
                // completes.
                pipeClient.BeginWaitForConnection(new AsyncCallback(Readed), null);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("Pipeserver " + name + " connect ex:" + ex.Message);
                return false;
            }
            // When the constructor succeeds, pipeClient is non-null, so this returns true whenever
            // no exception was thrown.
            if (pipeClient != null)
                return true;
            return false;
        }

        bool _isFirst = true;
        CancellationTokenSource _src = new CancellationTokenSource();
        private void Readed(IAsyncResult ar)
        {
            // Guards against starting a second pair of loops on the same stream.
            if (_isFirst)
            {
                _isFirst = false;
                // The token only stops the task from being scheduled if cancellation has already
                // happened; the loops check it themselves afterwards.
                Task.Factory.StartNew(async () =>
                {
                    await StartRead();
                }, _source.Token);

                Task.Factory.StartNew(async () =>
                {
                    await StartWrite();
                }, _source.Token);
            }
        }

        private async Task StartWrite()
        {
            // Disposing the writer also disposes pipeClient, so the pipe closes when this loop
            // ends.
            using (StreamWriter writer = new StreamWriter(pipeClient))
            {
                while (!_source.Token.IsCancellationRequested && pipeClient.CanWrite)
                {
                    // Empties every queued message before pausing 10 ms and re-checking
                    // cancellation.
                    while (Queue.Count > 0)
                    {
                        string sendMessage;
                        bool dequeued;
                        // The lock matches AddMessage and StopPipe, which touch the same queue
                        // from other threads.
                        lock (Queue) dequeued = Queue.TryDequeue(out sendMessage);
                        if (dequeued && !string.IsNullOrEmpty(sendMessage))
                        {
                            writer.Write(sendMessage);
                            writer.Flush();
                            try
                            {
                                // Blocks until the client has read everything written, and throws
                                // if the pipe is broken.
                                pipeClient.WaitForPipeDrain();
                            }
                            catch (Exception ex)
                            {
                                BrokenClient?.Invoke(null, ex.Message);
                            }
                        }
                    }
                    await Task.Delay(10);
                }
            }
        }
        bool _atWait = false;
        private async Task StartRead()
        {
            using (StreamReader reader = new StreamReader(pipeClient))
            {
                while (!_source.Token.IsCancellationRequested && pipeClient.IsConnected)
                {
                    if (pipeClient.CanRead)
                    {
                        try
                        {
                            // ReadToEnd returns only once the client stops writing or disconnects,
                            // so one event carries everything received up to then.
                            var last = reader.ReadToEnd();
                            if (!string.IsNullOrEmpty(last))
                                SendingMessage?.Invoke(null, new SendingMessage()
                                {
                                    Id = NAme,
                                    Message = last
                                });
                            await Task.Delay(10);
                        }
                        catch (Exception)
                        {
                            // Any read failure ends the loop, which disposes the reader and the
                            // pipe.
                            return;
                        }
                    }
                }
            }
        }

        internal void AddMessage(string message)
        {
            lock (Queue) Queue.Enqueue(message);
        }

        internal async Task StopPipe()
        {
            // Clearing first means the writer finds nothing left to send after cancellation.
            lock (Queue) Queue.Clear();
            _source.Cancel();
            // The loops poll cancellation every 10 ms, so this delay gives them time to exit.
            await Task.Delay(200);
            if (pipeClient.IsConnected)
            {
                try
                {
                    pipeClient.Disconnect();
                    GlobalData.logger.LogInformation("pipe disconnected");
                    pipeClient.Close();
                    GlobalData.logger.LogInformation("pipe closed");
                    pipeClient.Dispose();
                    GlobalData.logger.LogInformation("pipe discposed");
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("Stop pipe ex: " + ex.Message);
                }
            }
            _atWait = false;
        }
    }
}
