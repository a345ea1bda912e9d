/*
 * Runs a storage-redirection session for one image file through the shared Program._HLApiClient
 * and watches its transfer counter. Init checks the file, creates the redirection and starts
 * IDE-R. It then reads statistics once a second until cancellation, a stall or repeated read
 * failures. RedirectStart either sets the boot option and reboots, or starts a timer that keeps
 * checking the counter, and Close cancels the shared token and closes the session. Methods return
 * null or an empty string on success and a short text on failure.
 */
using System;
using welreTix.amtnew;

namespace welreTix.amtnew
{
    public class RedirectionController
    {
        private bool? _canStarted;
        public System.Threading.Timer _continueTimer;
        public string _fileName;
        public bool _isReboot;
        public bool _mustReboot;
        /// <summary>
        /// Cancelled by Close; Init's loop and the timer callback both stop on it, and it can't be
        /// reset, so one controller serves one session.
        /// </summary>
        private System.Threading.CancellationTokenSource _tokenSource;
        private bool _isStarted;
        public ulong _bytes;
        /// <summary>
        /// Counts consecutive failed or unchanged reads in Init, then timer ticks in
        /// ContinueTimerCheck, which starts from the value Init left.
        /// </summary>
        public int _period = 0;
        public RedirectionController(string fileName, bool action)
        {
            _fileName = fileName;
            _isReboot = action;
        _tokenSource = new System.Threading.CancellationTokenSource();
        _isStarted = false;
        }
        public event EventHandler Error;
    public event EventHandler Stoped;
    public string Init()
        {
            if (System.IO.File.Exists(_fileName))
            {
                // Adds the handlers attached to Stoped at this moment; handlers added to this
                // object afterwards are not forwarded.
                Program._HLApiClient.Stoped += Stoped;
                var result = Program._HLApiClient.CreateRedirection();
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }

                result = Program._HLApiClient.StartIder(_fileName);

                // An empty or null result means IDE-R started.
                if (string.IsNullOrEmpty(result))
                {
                    ulong oldbytes = 0;
                    _period = 0;
                _isStarted = true;
                // Loops until cancelled, 100 passes, or a stall; one statistic read a second.
                while (!_tokenSource.Token.IsCancellationRequested && !_tokenSource.IsCancellationRequested && _period < 100)
                    {
                        // Waits one second but wakes at once when Close cancels the token.
                        if (_tokenSource.Token.WaitHandle.WaitOne(1000))
                            break;
                        var tmpbytes = Program._HLApiClient.GetStatistics();
                        // -1 marks a failed read. Five failures are tolerated unless a changed
                        // counter resets _period, and the sixth returns an error.
                        if (tmpbytes == -1)
                        {
                            if (_period < 5)
                            {
                                _period++;
                                continue;
                            }
                            else
                            {
                                return "can't get statistic";
                            }
                        }
                        if ((ulong)tmpbytes != oldbytes)
                        {
                            _period = 0;
                            oldbytes = (ulong)tmpbytes;
                        }
                        else
                        {
                            // Example: with the counter stuck, _period goes from 0 to 11 over
                            // eleven reads and the twelfth breaks the loop, about twelve seconds
                            // after the last change. A first read of 0 already counts as
                            // unchanged.
                            if (tmpbytes == oldbytes && _period > 10)
                            {
                                break;
                            }
                            _period++;
                        }
                    }

                    // After the loop, cancellation returns an empty string and a count of exactly
                    // 5 is a statistic error. A counter that never left 0 means no data moved, and
                    // anything else is success (null).
                    if (_tokenSource.Token.IsCancellationRequested || _tokenSource.IsCancellationRequested)
                    {
                        return "";
                    }
                    else if (_period == 5)
                    {
                        return "cant receive statistic";
                    }
                    else 
                    {
                        if (oldbytes == 0)
                        {
                            return "connection failed";
                        }
                    }
                    return null;
                }
                else
                {
                    return  "file ex";
                }
            }
            else
            {
                return "not found";
            }
        }
        public string RedirectStart()
        {
            
                if (_isReboot)
                {
                    var result = Program._HLApiClient.SetBoot();
                    if (string.IsNullOrEmpty(result))
                    {
                        Program._HLApiClient.Reboot();
                        _mustReboot = true;
                        return null;
                    }
                    else
                    {
                        return result;
                    }
                }
                else
                {
                    // First check after one minute, then every ten minutes.
                    _continueTimer = new System.Threading.Timer(ContinueTimerCheck, null, 60000, 600000);//10 minute;
                    return null;
                }
            

        }

        /// <summary>
        /// Each tick adds one to _period until it passes 100; only then is the counter read. A
        /// failed read or an unchanged count raises Error, with a string as sender, and closes the
        /// session, while a changed count only stops the timer.
        /// </summary>
        private void ContinueTimerCheck(object state)
        {
            if (_tokenSource.IsCancellationRequested)
            {
                _continueTimer.Dispose();
                return;
            }
            if (_period > 100)
            {
                var bytes = Program._HLApiClient.GetStatistics();
                if (bytes == -1)
                {

                    Error?.Invoke("exNotFound", null);
                    Close();
                }
                else
                {
                    if (_bytes == (ulong)bytes)
                    {
                        Error?.Invoke("waitingexNotFound", null);
                        Close();
                    }
                    else
                    {
                        _continueTimer.Dispose();
                    }
                }
                return;
            }
            _period++;
        }

        public string Close()
        {
            // Cancelling first stops Init's wait and the timer callback; the controller's Close
            // receives _isReboot on either branch.
            _tokenSource.Cancel();
            if (_isStarted)
            {
                _continueTimer?.Dispose();
                return Program._HLApiClient.Close(_isReboot);
            }
            else
            {
                return Program._HLApiClient.Close(_isReboot);
            }
        }
    }
}
