using System.Diagnostics;
using welreTix.netcore.Controller.BackgroundControl;
using welreTix.netcore.Data.RemoteObjects.BackGroundModels;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Hosts a remote session in the session of a logged-on user (GlobalData.ExistedUserHost):
    /// starts the RDP host (welreTix.remoteHostServer) there and raises Killed when it ends.
    /// </summary>
    public class RdpHostController
    {
        private readonly string _user;
        private uint _sessionId;
        private Process _host;
        private bool _killing;

        public event EventHandler Killed;

        /// <summary>
        /// Why the last Start failed.
        /// </summary>
        public string Error { get; private set; }

        public RdpHostController(string user)
        {
            _user = user;
        }

        /// <summary>
        /// True when the user has a session here; that session is the one Start uses.
        /// </summary>
        public bool IsUser(string user)
        {
            ForeGroundSession session = ForeGroundSession.GetSessions()?.FirstOrDefault(x => string.Equals(x.Name, user, StringComparison.OrdinalIgnoreCase));
            if (session == null)
            {
                return false;
            }
            _sessionId = session.SessionId;
            return true;
        }

        /// <summary>
        /// Logs off the sessions of other users; true when the user's own session is then known.
        /// </summary>
        public bool KillSessions()
        {
            List<ForeGroundSession> sessions = ForeGroundSession.GetSessions();
            if (sessions == null)
            {
                return false;
            }
            List<uint> others = sessions.Where(x => !string.Equals(x.Name, _user, StringComparison.OrdinalIgnoreCase)).Select(x => x.SessionId).ToList();
            if (others.Count > 0)
            {
                welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.Terminal.KillSessions.KillSelectedSessions(others);
            }
            return IsUser(_user);
        }

        public async Task<bool> Start(Guid deviceId, Guid ticketId, RemoteEnums.SessionsEnum session, string url)
        {
            string token = await GlobalData.remoteRestClient.GetToken();
            string args = $"-ticketId {ticketId} -session {session} -url {url} -token {token} -userId {Guid.Empty} -deviceId {deviceId}";
            if (!SessionHandle.StartSession(_sessionId, "\"" + GlobalData.PATH_AGENT_AXHost + "\" " + args))
            {
                Error = "host not started";
                return false;
            }
            await Task.Delay(2000);
            _host = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(GlobalData.AxHostProccessName))
                           .FirstOrDefault(x => x.SessionId == _sessionId);
            if (_host == null)
            {
                Error = "host exited";
                return false;
            }
            _host.EnableRaisingEvents = true;
            _host.Exited += (s, e) =>
            {
                if (!_killing)
                {
                    Killed?.Invoke("host exited " + _host.ExitCode, EventArgs.Empty);
                }
            };
            return true;
        }

        /// <summary>
        /// Ends the host; with raiseKilled the Killed event is raised as for an exit.
        /// </summary>
        public async Task<bool> Kill(bool raiseKilled)
        {
            if (_host == null || _host.HasExited)
            {
                return false;
            }
            _killing = !raiseKilled;
            _host.Kill(entireProcessTree: true);
            await _host.WaitForExitAsync();
            return true;
        }
    }
}
