using System.Diagnostics;
using Microsoft.Extensions.Logging;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;
using welreTix.netcore.Interfaces;

namespace welreTix.netcore.Listener
{
    /// <summary>
    /// Watches a helper process the agent started (the remote helper); while it is not stopped and
    /// restarting is asked for, a helper that has ended is started again through the same command.
    /// </summary>
    public class ProccessNewStarterSollalor : IDisposable
    {
        private readonly string _path;
        private readonly string _name;
        private readonly string _arguments;
        private readonly bool _restart;
        private readonly IRemoteCommand _command;
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

        public bool IsStoped { get; set; }

        public ProccessNewStarterSollalor(string path, string name, string arguments, bool restart, IRemoteCommand command)
        {
            _path = path;
            _name = name;
            _arguments = arguments;
            _restart = restart;
            _command = command;
        }

        public void Start()
        {
            var token = _tokenSource.Token;
            _ = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(5000, token).ContinueWith(_ => { });
                    if (token.IsCancellationRequested || IsStoped)
                        continue;
                    if (Process.GetProcessesByName(_name).Length == 0 && _restart)
                    {
                        GlobalData.logger?.LogInformation("restart " + _name);
                        _command?.StartProcess(nint.Zero, _path + " " + _arguments, SessionsEnum.Background);
                    }
                }
            });
        }

        public void Dispose()
        {
            IsStoped = true;
            _tokenSource.Cancel();
        }
    }
}
