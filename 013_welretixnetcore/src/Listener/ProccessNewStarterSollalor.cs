using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;
using welreTix.netcore.Interfaces;
using Timer = System.Timers.Timer;

namespace welreTix.netcore.Listener
{
    /// <summary>
    /// Watches a helper process the agent started (the remote helper of a remote session): while
    /// the session is on (IsStoped false) and restart is set, a helper that ended is started again
    /// in the active user session through the platform command.
    /// </summary>
    public class ProccessNewStarterSollalor : IDisposable
    {
        private readonly string _path;
        private readonly string _processName;
        private readonly string _arguments;
        private readonly bool _restart;
        private readonly IRemoteCommand _command;
        private readonly Timer _timer = new Timer(2000);

        /// <summary>
        /// Set when the session ends, so an ended helper is no longer started again.
        /// </summary>
        public bool IsStoped { get; set; }

        public ProccessNewStarterSollalor(string path, string processName, string arguments, bool restart, IRemoteCommand command)
        {
            _path = path;
            _processName = processName;
            _arguments = arguments;
            _restart = restart;
            _command = command;
            _timer.AutoReset = true;
            _timer.Elapsed += (s, e) => Check();
        }

        public void Start()
        {
            IsStoped = false;
            _timer.Start();
        }

        private void Check()
        {
            if (IsStoped || !_restart)
            {
                return;
            }
            // By part of the name, as the controller's watchdog finds it ("welreTix.remote.dll" under dotnet).
            if (Process.GetProcesses().Any(x => x.ProcessName.Contains(_processName)))
            {
                return;
            }
            try
            {
                GlobalData.logger?.LogInformation(_processName + " ended; starting it again");
                _command?.StartProcess(nint.Zero, _path + " " + _arguments, SessionsEnum.ActiveUserSessions);
            }
            catch (Exception ex)
            {
                GlobalData.logger?.LogError("ProccessNewStarterSollalor: " + ex.Message);
            }
        }

        public void Dispose()
        {
            IsStoped = true;
            _timer.Stop();
            _timer.Dispose();
        }
    }
}
