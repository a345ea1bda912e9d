/*
 * Init checks with Found, tries Create if nothing is found, then checks again, returning false if
 * Create or the second check fails. Start runs a background loop that passes the newest queued
 * sensor-list array to WriteObj, which starts GetData without awaiting it. Stop clears the queue,
 * waits one second, then awaits MakeEmpty.
 */
#pragma warning disable CA1416
using welreTix.netcore.S4aPMEventLog;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.Eventing.Reader;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace welreTix.netcore.Listener.Setters
{
    internal partial class WMIData : ISetter
    {
        ConcurrentQueue<NewSubSensorList[]> _concurency = new ConcurrentQueue<NewSubSensorList[]>();

        public event Func<int, Task> UpdateTime;
        public async Task<bool> Init()
        {
            if (!Found())
            {
                if (Create())
                {
                    if (!Found())
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        public async Task Start(CancellationToken token)
        {
            _ = Task.Factory.StartNew(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    NewSubSensorList[] value = null;

                    // Empties the queue but keeps only the last array dequeued; if A, B and C are
                    // waiting, value ends as C and A and B are discarded.
                    while (_concurency.TryDequeue(out var item)) { value = item; }

                    if (value != null)
                        WriteObj(value);
                }

            }, token);
        }

        private void WriteObj(NewSubSensorList[] newObj)
        {
            _ = GetData();
        }

        public async Task Stop()
        {
            _concurency.Clear();
            await Task.Delay(1000);
            await MakeEmpty();
        }
    }
}
