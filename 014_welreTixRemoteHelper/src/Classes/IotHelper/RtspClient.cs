/*
 * Wraps the RtspClientCreator client to pull an RTSP stream and turns each received frame into a
 * NewImage event that carries the bytes, a local timestamp and the bit-rate value given to the
 * constructor. Start creates a fresh cancellation source and runs ConnectAsync. ConnectAsync
 * retries the connection, then keeps receiving until Stop clears _connected or receive errors pile
 * up. Failures surface as a false result and as Broken or Stoped events.
 */
using welreTix.RemoteHelper.Classes.IotHelper.RtspClientCreator;

namespace welreTix.RemoteHelper.Classes.IotHelper
{
    public class RtspClient : IVideoUser
    {
        /// <summary>
        /// Each Start creates a new source, and its token is passed to every connect, receive and
        /// retry delay.
        /// </summary>
        private CancellationTokenSource? _token;
        private DateTime _lastTimeStamp;
        private int _currentBPS;
        /// <summary>
        /// Set after a successful connect and cleared by Stop. The receive loop checks it before
        /// each call, so Stop takes effect once the current receive returns.
        /// </summary>
        private bool _connected;
        public event EventHandler? Started;
        public event EventHandler<NewImageReceived>? NewImage;
        public event EventHandler? Stoped;
        public event EventHandler? Broken;
        public RtspClient(int currentBPS)
        {
            _currentBPS = currentBPS;
        }
        /// <summary>
        /// The event is raised with the NewImageReceived object as sender and null arguments, so
        /// handlers read the data from the sender.
        /// </summary>
        private void NewImageEx(byte[] image)
        {
            NewImage?.Invoke(new NewImageReceived
            {
                DateStamp = _lastTimeStamp,
                Image = image,
                Quality = _currentBPS
            }, null);
        }
        private void StopedEx(bool isStoped, string? error=null)
        {
            Stoped?.Invoke(new EndMessage
            {
                IsStoped = isStoped,
                DateStamp = DateTime.UtcNow,
                ErrorMessage= error
            }, null);
        }
        private void BrokenEx(string error)
        {
            Broken?.Invoke(new BrokenMessage
            {
                LastReceivedTimeStamp = _lastTimeStamp,
                Message= error
            }, null);
        }
        /// <summary>
        /// Any exception from parsing the URL or from ConnectAsync, including a cancelled retry
        /// delay, becomes a false result.
        /// </summary>
        public async Task<bool> Start(string url, string userName, string password, bool isProxy, string? domainName = null)
        {
            _token = new CancellationTokenSource();
            try
            {
                return await ConnectAsync(new System.Net.NetworkCredential(userName, password),new Uri(url));
            }
            catch
            {
                return false;
            }
        }
        private async Task<bool> ConnectAsync(System.Net.NetworkCredential? networkCredential,Uri uri)
        {
            var delay = TimeSpan.FromSeconds(5);
            using (var rtspClient = new RtspClientCreator.RtspClient(new ConnectionParameters(uri, networkCredential)))
            {
                // Allows up to 20 connect attempts 5 seconds apart, about 100 seconds of waiting,
                // before giving up.
                int count = 0;
                // Stays null until a connect succeeds or a frame arrives; only true lets the
                // receive loop run, so a failed connect phase returns false.
                bool? isElapsed = null;
                Task? endtask = null;
                var timer = new System.Timers.Timer();
                timer.Interval=10000;
                timer.Elapsed += (e, a) =>
                {
                    isElapsed = false;
                    timer.Stop();
                    endtask.Dispose();
                };
                rtspClient.FrameReceived += (sender, frame) =>
                {
                    _lastTimeStamp=DateTime.Now;
                    NewImageEx(frame.FrameSegment.ToArray());
                    isElapsed = true;
                    timer.Stop();
                };
                while (count < 20)
                {

                    try
                    {
                        endtask=rtspClient.ConnectAsync(_token.Token);
                        await endtask;
                        _connected = true;
                        if (isElapsed == null)
                        {
                            isElapsed = true;
                        }
                        break;                  
                    }
                    catch (OperationCanceledException)
                    {
                        Broken?.Invoke("OperationCanceledException", null);
                        return false;
                    }
                    catch (RtspClientException e)
                    {
                        // If the token cancels this delay, the exception is thrown from inside
                        // this catch block and leaves the method, so Start returns false.
                        await Task.Delay(delay, _token.Token);
                        count++;
                    }
                }
                if (isElapsed == true)
                {
                    count = 0;
                    // count now tracks consecutive failed receives; any successful receive sets it
                    // back to 0, so only 20 errors in a row end the loop.
                    while (_connected == true && count < 20)
                    {
                        try
                        {
                            await rtspClient.ReceiveAsync(_token.Token);
                            count = 0;
                        }
                        catch (OperationCanceledException)
                        {
                            Stoped?.Invoke("OperationCanceledException", null);
                            return false;
                        }
                        catch (RtspClientException e)
                        {
                            Console.WriteLine(e.ToString());
                            await Task.Delay(delay, _token.Token);
                            count++;
                        }
                    }
                    // Reaching 20 while still connected means the stream failed rather than being
                    // stopped, so Broken is raised and false returned; leaving through Stop
                    // returns true.
                    if (_connected == true && count == 20)
                    {
                        Broken?.Invoke("Ended", null);
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Stop only clears the flag and does not cancel _token.
        /// </summary>
        public async Task<bool> Stop()
        {
            try
            {
                _connected = false;
                return true;
            }
            catch 
            {
                return false;
            }
        }
    }
}
