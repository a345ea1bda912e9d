/*
 * Records a heartbeat timestamp every second and reports an upcoming power-off to the server. The
 * constructor starts WriteTimeStamp and watches the /run/systemd/shutdown directory. When a file
 * there is created or changed, its first line is parsed into _untilTime, and one SendState loop is
 * started, guarded by _lock. SendState sends an Off power state once the scheduled time is under
 * 17 seconds away and cancels the shared token, which ends the heartbeat. When the file is
 * deleted, _untilTime becomes null, the loop ends and the heartbeat restarts with a fresh token.
 */
using welreTix.netcore.Data;

using Microsoft.Win32;

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
    internal class ShutdownWriter
    {
        private FileSystemWatcher _deadWatcher;
        /// <summary>
        /// Scheduled shutdown time read from the watched file. Null means none is pending, and a
        /// value is what keeps SendState looping.
        /// </summary>
        private DateTime? _untilTime;
        private Task _writeTask;
        /// <summary>
        /// Stops WriteTimeStamp. SendState replaces it after a cancelled shutdown, since a
        /// cancelled source cannot be reset.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Set while a SendState loop runs, so further file events only refresh _untilTime.
        /// </summary>
        private bool _lock;
        internal ShutdownWriter()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _writeTask = new Task(async () => { await WriteTimeStamp(); });
            _writeTask.Start();
            Task.Factory.StartNew(async () => { await _writeTask; }, _cancellationTokenSource.Token);
            InitFileWatcher();
            
        }
        private void InitFileWatcher()
        {
            _deadWatcher = new FileSystemWatcher("/run/systemd/shutdown");
            _deadWatcher.Created += DeadWatcherCreated;
            _deadWatcher.Deleted += DeadWatcherDeleted;
            _deadWatcher.Changed += FileChanged;

            _deadWatcher.Filter = "*";
            _deadWatcher.EnableRaisingEvents = true;

            
        }

        /// <summary>
        /// Waits one second before reading the file, then refreshes the time, and starts a
        /// SendState loop when none is running.
        /// </summary>
        private void FileChanged(object sender, FileSystemEventArgs e)
        {
            Task.Factory.StartNew(async() =>
            {
                await Task.Delay(1000);
                _untilTime = GetTime(e.FullPath);
                if (!_lock)
                {
                    _lock = true;
                    _ = Task.Factory.StartNew(async () => { await SendState(); });
                }
                
            });
        }

        /// <summary>
        /// Takes the text after the first "=" on the first line, divides the number by 1000 and
        /// reads the result as Unix milliseconds in local time; "USEC=5000000" gives 5000 ms after
        /// the epoch. Empty, non-numeric or non-positive values give null.
        /// </summary>
        private DateTime? GetTime(string name)
        {
            using (var red = new StreamReader(name))
            {
                var _data = red.ReadLine();
                if (!string.IsNullOrEmpty(_data))
                {
                    var _str = _data.Split("=")[1];
                    if (!string.IsNullOrEmpty(_str) && long.TryParse(_str, out long val))
                    {
                        val /= 1000;
                        if (val > 0)
                        {
                            DateTimeOffset time = DateTimeOffset.FromUnixTimeMilliseconds(val);
                            return time.LocalDateTime;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Clearing the time is what ends a running SendState loop.
        /// </summary>
        private void DeadWatcherDeleted(object sender, FileSystemEventArgs e)
        {
                 _untilTime = null;
        }

        /// <summary>
        /// Same steps as FileChanged, for a newly created file.
        /// </summary>
        private void DeadWatcherCreated(object sender, FileSystemEventArgs e)
        {
            Task.Factory.StartNew(async () =>
            {
                await Task.Delay(1000);
                _untilTime = GetTime(e.FullPath);
                if (!_lock)
                {
                    _lock = true;
                    _ = Task.Factory.StartNew(async () => { await SendState(); });
                }

            });
        }


        /// <summary>
        /// Writes the current time in round-trip "o" format each second. The token is checked only
        /// after the delay, so at least one write happens and cancellation takes effect within
        /// about a second.
        /// </summary>
        private async Task WriteTimeStamp()
        {
           
                do
                {
                    LinuxUtils.SetIntoFile("LastStamp", "LastDateTimeStamp", $"{DateTime.Now.ToString("o")}");
                    await Task.Delay(1000);
                }
                while (!_cancellationTokenSource.IsCancellationRequested);
        }

        private async Task SendState()
        {

            // Polls every 100 ms. While the remaining time is under 17 seconds, the Off state,
            // stamped with the scheduled time in Unix seconds, is sent again on each pass until
            // _untilTime becomes null.
            while (_untilTime.HasValue)
            {
                if ((_untilTime.Value - DateTime.Now).TotalSeconds < 17)
                {
                    await GlobalData.Connection.SavePowerState(
                        new Data.DeviceDtoWithPowerState()
                        {
                            DeviceDto = GlobalData.DeviceId,
                            State = (int)Readers.PowerStateEnum.Off,
                            TimeStamp = new DateTimeOffset(_untilTime.Value).ToUnixTimeSeconds()
                        }, false);
                    _cancellationTokenSource.Cancel();
                }
                await Task.Delay(100);
            }
            _lock = false;
            _cancellationTokenSource = new CancellationTokenSource();
            _writeTask = new Task(async () => { await WriteTimeStamp(); });
            _writeTask.Start();
            Task.Factory.StartNew(async () => { await _writeTask; }, _cancellationTokenSource.Token);
        }
    }
}
