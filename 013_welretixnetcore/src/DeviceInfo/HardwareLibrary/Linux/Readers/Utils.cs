/*
 * Helpers for reading a log that may still be growing. Waiting polls every 100 ms until the reader
 * has data or a timeout passes, and WaitofString reads lines until one contains a pattern.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers
{
    static class Utils
    {
        /// <summary>
        /// Returns false when the timeout has elapsed by the time polling stops, and true once the
        /// reader is no longer at end of stream. It waits at least 100 ms.
        /// </summary>
        internal static async Task<bool> Waiting(StreamReader stream, TimeSpan time)
        {
            CancellationTokenSource cancellation = new CancellationTokenSource();
            cancellation.CancelAfter(time);
            do
                await Task.Delay(100);
            while (stream.EndOfStream && !cancellation.IsCancellationRequested);
            return !cancellation.IsCancellationRequested;
        }

        /// <summary>
        /// Gives up after one minute without a new line or three minutes overall. Lines that do not
        /// match are consumed, and read errors are ignored.
        /// </summary>
        public static async Task<bool> WaitofString(StreamReader sr, string pattern)
        {
            CancellationTokenSource overLayTokenSource = new CancellationTokenSource();
            overLayTokenSource.CancelAfter(new TimeSpan(0, 3, 0));

            while (!overLayTokenSource.IsCancellationRequested)
            {
                if (await Waiting(sr, new TimeSpan(0, 1, 0)))
                {
                    try
                    {
                        string data = sr.ReadLine();
                        if (data.Contains(pattern))
                            return true;
                    }

                    catch
                    { }

                }
                else
                    return false;
            }
            return false;
        }
    }
}
