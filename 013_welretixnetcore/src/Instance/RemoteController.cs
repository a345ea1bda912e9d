/*
 * Starts and watches an external remote-control agent process for one device and ticket, then
 * tears it down again. RemoteControllerInitialize gets a room from the server or from the
 * basic-device endpoint and turns it into a command line. It starts the agent through the platform
 * command object and a ProccessNewStarterSollalor watcher, then attaches a shared 15-second timer
 * as a watchdog. KillProcess, StopDevice, the watchdog and the room-ended and room-rejected
 * handlers all end in Destructor, which sends an empty remote user through GlobalData.Connection,
 * disposes the watcher, marks the controller free and detaches the timer. On Windows, TryAddRemote
 * turns on Remote Desktop and records whether it was already on, so AddToTSConnectionsRegistry can
 * restore the old setting during teardown.
 */
using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.Data.RemoteObjects.BackGroundModels;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.MarshalObject;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.Terminal;
using welreTix.netcore.Enum;
using welreTix.netcore.Helper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using welreTix.netcore.Controller;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace welreTix.netcore.Instance
{
    public class RemoteController
    {
        private string _username;
        /// <summary>
        /// Agent process tracked by the teardown paths, which kill it if it is still running, close
        /// it and reset the field to null.
        /// </summary>
        private Process Process;
        /// <summary>
        /// Set after a room is obtained: true when the foreground session list is null or already
        /// has entries, false when it is empty.
        /// </summary>
        private bool _shouldStopped;
        /// <summary>
        /// Shared by every instance: each controller attaches its Elapsed handler on a successful
        /// start and removes it again in Destructor.
        /// </summary>
        private static System.Timers.Timer timer = new System.Timers.Timer(15000) { };
        /// <summary>
        /// Set to false at the start of initialization and back to true when no room is returned,
        /// when initialization throws, and in Destructor.
        /// </summary>
        public bool IsFree { get; set; } = true;
        /// <summary>
        /// Watcher for the agent executable, created for each start attempt; Destructor and Stop
        /// dispose it, and KillProcess sets its IsStoped flag.
        /// </summary>
        private Listener.ProccessNewStarterSollalor _proccess;
        public bool? CanStop { get; set; }
        public string CurrentUser { get; internal set; }
        public ForeGroundSession Session { get; set; }
        /// <summary>
        /// Written only by SendEndTicket.
        /// </summary>
        public bool? IsSessionEnded { get; private set; }
        /// <summary>
        /// Reset to null by RemoteControllerInitializeDevice and set to true by SendStartTicketRep;
        /// the device initializer polls it until it has a value.
        /// </summary>
        public bool? IsSessionStarted { get; set; }
        Guid _deviceId;
        internal Guid _ticketId;
        RemoteEnums.SessionsEnum _session;
        Interfaces.IRemoteCommand _command = null;
        /// <summary>
        /// StopDevice logs off foreground sessions only when this is false.
        /// </summary>
        private bool _isTest = true;
        /// <summary>
        /// Filled only on Windows, in the constructor: true when foreground sessions already
        /// existed, which stops KillProcess from logging them off later.
        /// </summary>
        public bool IsHasSessions = false;
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// True means there is nothing to restore; TryAddRemote sets it to false when it had to
        /// turn Remote Desktop on, and the teardown paths then write the deny flag back.
        /// </summary>
        bool _isToRemove = true;
        /// <summary>
        /// Stays 0 unless SetFrom receives a TaskEventDtoFrom; it is passed to the agent as the
        /// -wkm argument.
        /// </summary>
        int _wkm;
        /// <summary>
        /// When set, it is passed to GetRoom and also replaces room.Url in the -url argument.
        /// </summary>
        string _externUrl;
        /// <summary>
        /// Picks the command implementation by OS; for any other OS value _command stays null. On
        /// Windows it also records whether sessions already exist.
        /// </summary>
        public RemoteController()
        {
            switch (GlobalData.CurrentOS)
            {
                case OSType.Windows:
                    _command = new WindowsCommand();
                    List<ForeGroundSession> sessions = ForeGroundSession.GetSessions();
                    IsHasSessions = sessions != null && sessions.Count > 0;
                    break;

                case OSType.Linux:
                    _command = new DeviceInfo.HardwareLibrary.Linux.LinuxCommand();
                    break;
            }
        }

        /// <summary>
        /// Must run before RemoteControllerInitialize, because that method reads _wkm and
        /// _externUrl when it builds the arguments.
        /// </summary>
        public void SetFrom(TaskEventDto dto)
        {
            if (dto is TaskEventDtoFrom f)
            {
                this._wkm = 1;
                this._externUrl = f.Url;
            }
        }

        /// <summary>
        /// Gets a room, builds key/value arguments, and starts the agent with them. It returns true
        /// only when _command.StartProcess succeeds, in which case the watcher and the watchdog
        /// timer are started. Every failure path logs and returns false.
        /// </summary>
        public async Task<bool> RemoteControllerInitialize
                  (RemoteEnums.SessionsEnum session,
                    Guid deviceId,
                    Guid ticketId,
                    Guid userId,
                    bool isReboot,
                    bool isFileTransfer,
                    string pwd = null,
                    string url = null,
                    bool isBasic = false,
                    string username = null,
                    Version amtVersion = null,
                    string urlId = null)
        {
            try
            {
                IsFree = false;
                _deviceId = deviceId;
                _ticketId = ticketId;
                _session = session;
                // Dictionary.Add throws on a repeated key, so each flag may be added only once;
                // such a throw is caught below and counts as a failed start.
                Dictionary<string, string> pairs = new Dictionary<string, string>();
                pairs.Add("-deviceId", deviceId.ToString());
                pairs.Add("-ticketId", ticketId.ToString());

                if (!string.IsNullOrEmpty(pwd))
                {
                    pairs.Add("-pwd", pwd);
                }

                pairs.Add("-wkm", this._wkm.ToString());

                RemoteRoom room = null;

                // Regular devices go through GlobalData.Connection and may use the external URL;
                // basic devices go through the REST client.
                if (!isBasic)
                {
                    room = await GetRoom(deviceId, ticketId, isReboot, session, this._externUrl);
                }
                else
                {
                    room = await GlobalData.remoteRestClient.GetRoomForBasicDevice(deviceId, ticketId, isReboot, session);
                }
                if (room != null)
                {
                    List<ForeGroundSession> session1 = ForeGroundSession.GetSessions();
                    _shouldStopped = (session1 == null || session1.Count > 0);

                    // A user id carried by the room takes precedence over the userId argument.
                    if (room.UserId != null)
                    {
                        pairs.Add("-userId", room.UserId.Value.ToString());
                    }
                    else
                    {
                        pairs.Add("-userId", userId.ToString());
                    }
                    pairs.Add("-isReconnect", isReboot.ToString());
                    pairs.Add("-url", this._externUrl != null ? this._externUrl : room.Url);

                    if (urlId != null)
                    {
                        pairs.Add("-urlId", url);
                    }

                    pairs.Add("-session", session.ToString());
                    pairs.Add("-transfer", isFileTransfer.ToString());

                    if (username != null)
                    {
                        pairs.Add("-uname", username);
                    }

                    // For a gateway basic device, the port depends on the AMT major version. For
                    // example, major 11 gives 5900, while major 16 or a missing version makes
                    // FindPort probe the url address. The url is also forwarded as -urls.
                    if (session == RemoteEnums.SessionsEnum.GateWayBackgroundForBasicDevice)
                    {
                        if (amtVersion != null)
                        {
                            GlobalData.logger.LogInformation($"RemoteControllerInitialize: amtVersion {amtVersion.Major}");
                            if (amtVersion.Major < 13)
                            {
                                pairs.Add("-port", 5900.ToString());
                            }
                            else
                            {
                                pairs.Add("-port", await FindPort(url));
                            }
                        }
                        else
                        {
                            GlobalData.logger.LogInformation("RemoteControllerInitialize: amtVersion == NULL");
                            pairs.Add("-port", await FindPort(url));
                        }

                        pairs.Add("-urls", url);
                    }
                    else
                    {
                        // All other sessions use the port that the room reports.
                        pairs.Add("-port", room.Port.ToString());
                    }
                    // A zero token is passed to StartProcess, which chooses how the process is
                    // launched.
                    nint hToken = nint.Zero;
                    string values = "";

                    // Windows keys are used as they are, as in "-deviceId <id>"; other platforms
                    // get one more dash, as in "--deviceId <id>". Each value is quoted with
                    // QuoteArgument, and every pair ends with a space.
                    if (this._command is WindowsCommand)
                    {
                        foreach (KeyValuePair<string, string> item in pairs)
                        {
                            values += item.Key + " " + QuoteArgument(item.Value) + " ";
                        }
                    }
                    else
                    {
                        foreach (KeyValuePair<string, string> item in pairs)
                        {
                            values += "-" + item.Key + " " + QuoteArgument(item.Value) + " ";
                        }
                    }

                    GlobalData.logger.LogDebug("connection ops");
                    // The watcher is created before the launch attempt but is started only when
                    // StartProcess reports success.
                    this._proccess = new Listener.ProccessNewStarterSollalor(GlobalData.PATH_AGENT_REMOTE, "welreTix.remote", values, true, this._command);

                    // StartProcess gets the agent path followed by the argument string as one
                    // command line.
                    if (_command.StartProcess(hToken, GlobalData.PATH_AGENT_REMOTE + " " + values, session))
                    {
                        this._proccess.Start();
                        // Subscribed once per start and removed again in Destructor.
                        timer.Elapsed -= Timer_Elapsed;
                        timer.Elapsed += Timer_Elapsed;
                        timer.Start();
                        return true;
                    }
                    else
                    {
                        // On this path the new watcher is not started and IsFree is not reset.
                        GlobalData.logger.LogDebug("not started");

                        return false;
                    }
                }
                else
                {
                    GlobalData.logger.LogDebug("connection err room null");
                    IsFree = true;
                    return false;
                }
            }
            catch (System.Exception ex)
            {
                // Any exception, including a duplicate dictionary key or a failed room call, is
                // logged and written to the device error log, and the controller is marked free.
                GlobalData.logger.LogError("start process ERROR " + ex);
                DeviceLoggingController.AddDeviceErrorLog("remote_startProcess ERROR", ex.Message);
                IsFree = true;
                return false;
            }
        }

        /// <summary>
        /// Returns true when the registry could be read or updated, and stores whether Remote
        /// Desktop was already allowed. It returns false only when
        /// TryToRemoveFromTSConnectionsRegistry reports an error with null.
        /// </summary>
        internal bool TryAddRemote()
        {
           bool? oldSettings  = TryToRemoveFromTSConnectionsRegistry();
            if(oldSettings.HasValue)
            {
                this._isToRemove = oldSettings.Value;
                GlobalData.logger.LogError("has rem value " + oldSettings.ToString());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Makes sure fDenyTSConnections is 0, which allows Remote Desktop connections. It returns
        /// true when the value was already 0, false when it had to write 0, and null when the key
        /// cannot be opened or a read or write fails.
        /// </summary>
        bool? TryToRemoveFromTSConnectionsRegistry()
        {
            RegistryKey key = null;
            try
            {
                // Opened writable, because the value may be set here.
                key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Terminal Server", true);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError(" TryToRemoveFromTSConnectionsRegistry connect ex:" + ex.Message);

                return null;
            }

            try
            {
                if(key != null && key.GetValueNames().Contains("fDenyTSConnections"))
                {
                    // A value that is not an int counts as -1 and is overwritten. For example, a
                    // stored DWORD 1 is read as 1, so 0 is written and the method returns false.
                    int currentValue = key.GetValue("fDenyTSConnections") is int co ? co : -1;
                    if(currentValue == 0)
                    {
                        key.Close();
                        return true;
                    }
                    else
                    {
                        key.SetValue("fDenyTSConnections", 0, RegistryValueKind.DWord);
                        key.Close(); 
                        return false;
                    }
                }
                else
                {
                    key.SetValue("fDenyTSConnections", 0, RegistryValueKind.DWord);
                    key.Close();
                    return false;
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError(" TryToRemoveFromTSConnectionsRegistry fDenyTSConnections ex:" + ex.Message);

                try
                {
                    key.Close();
                }
                catch (Exception ex2)
                {
                    GlobalData.logger.LogError(" TryToRemoveFromTSConnectionsRegistry fDenyTSConnections close ex:" + ex2.Message);
                }

                return null;
            }
        }

        /// <summary>
        /// Puts back the deny flag (1) only when an earlier TryAddRemote found Remote Desktop
        /// disabled; otherwise there is nothing to restore and it returns true.
        /// </summary>
        internal bool AddToTSConnectionsRegistry()
        {
            RegistryKey key = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Terminal Server", true);
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError(" AddToTSConnectionsRegistry connect ex:" + ex.Message);

                return false;
            }

            if (!this._isToRemove)
            {
                try
                {
                    key.SetValue("fDenyTSConnections", 1, RegistryValueKind.DWord);
                    key.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError(" AddToTSConnectionsRegistry connect ex:" + ex.Message);
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true when there is no process, when it has already exited, or when Kill
        /// succeeds, in which case IsCanceled is set. It returns false only when Kill throws.
        /// </summary>
        internal bool StopProcess()
        {
            if (this.Process != null && !this.Process.HasExited)
            {
                try
                {
                    this.Process.Kill();
                    IsCanceled = true;
                    return true;
                }
                catch
                {

                }

                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Starts the AxHost test process with arguments from GetArgs and returns a pair of success
        /// and message. After a 10-second head start it checks every 2 seconds, for up to 3
        /// minutes, whether the process has exited or a foreground session has appeared.
        /// </summary>
        internal async Task<KeyValuePair<bool, string>> MakeTest(Guid deviceId,
                                                                 Guid ticketId,
                                                                 Guid userId,
                                                                 RemoteEnums.SessionsEnum session)
        {
            // GetArgs reads these fields, so they must be set before it is called.
            _deviceId = deviceId;
            _ticketId = ticketId;
            _session = session;
            // This local hides the Process field, so the field is not changed by a test.
            Process Process = new Process();
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    FileName = GlobalData.PATH_AGENT_AXHost,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                };
                GlobalData.logger.LogError("mein test " + GlobalData.PATH_AGENT_AXHost);
                startInfo.Arguments = await GetArgs(userId);

                Process.StartInfo = startInfo;

                try
                {
                    Process.Start();
                    // Handed on: the BackgroundSessionEndConcluded event ends it.
                    GlobalData.BackgroundSession = new Controller.RdpController.BackgroundControl.AxHostController(Process);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("Make test ex:" + ex.Message);
                    return new KeyValuePair<bool, string>(false, ex.Message);
                }

                // The 10-second head start comes before the 3-minute window begins, so the method
                // can take about 3 minutes 10 seconds before it returns TimeOut.
                await Task.Delay(10000);
                var src = new CancellationTokenSource();
                src.CancelAfter(new TimeSpan(0, 3, 0));

                while (!src.Token.IsCancellationRequested)
                {
                    try
                    {
                        Process.Refresh();
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogError("MakeTest ex:" + ex.Message);
                    }

                    if (Process.HasExited)
                    {
                        // If the exit code cannot be read, the process is killed and closed and
                        // treated as -5, which GetCodeFatalCode reports as "stall".
                        int i;
                        try
                        {
                            i = Process.ExitCode;
                        }
                        catch
                        {
                            //stalled
                            try
                            {
                                Process.Kill();
                                Process.Close();
                            }
                            catch
                            {

                            }

                            i = -5;
                        }
                        GlobalData.logger.LogError("MakeTest excode:" + Process.ExitCode.ToString());

                        return new KeyValuePair<bool, string>(false, GetCodeFatalCode(i));
                    }

                    List<ForeGroundSession> session1 = ForeGroundSession.GetSessions();
                    // Any foreground session counts as success, even if the test process is still
                    // running.
                    if (session1 != null && session1.Count > 0)
                    {
                        return new KeyValuePair<bool, string>(true, null);
                    }

                    await Task.Delay(2000);
                }

                return new KeyValuePair<bool, string>(false, "TimeOut");
            }
            finally
            {
                // The process is disposed only when no BackgroundSession holds it; once the
                // AxHostController has it, that controller owns it.
                if (Process != null && GlobalData.BackgroundSession == null) Process.Dispose();
            }
        }

        /// <summary>
        /// Turns the test host's exit code into a message; any code not listed, including 0, gives
        /// "normal". For example, exit code 2 gives "user disconnected".
        /// </summary>
        private string GetCodeFatalCode(int exitCode)
        {
            switch (exitCode)
            {
                case 2:
                    return "user disconnected";
                case 1:
                    return "dll error";
                case -3:
                    return "password decode error";
                case -1:
                    return "HttpCode BadRequest";
                case -5:
                    return "stall";
                default:
                    return "normal";
            }
        }

        /// <summary>
        /// Builds the AxHost command line from the fields set by MakeTest, asking the REST client
        /// for a fresh token on each call. Trim removes the space left after the last pair.
        /// </summary>
        private async Task<string> GetArgs(Guid userId)
        {
            Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();

            string vlues = "";

            keyValuePairs.Add("-ticketId", _ticketId.ToString());
            keyValuePairs.Add("-session", _session.ToString());
            keyValuePairs.Add("-url", GlobalData.remoteRestClient.GetSource().ToString());
            keyValuePairs.Add("-token", await GlobalData.remoteRestClient.GetToken());
            keyValuePairs.Add("-userId", userId.ToString());

            // Only gateway sessions for basic devices also pass the device id.
            if (_session == RemoteEnums.SessionsEnum.GateWayBackgroundForBasicDevice)
            {
                keyValuePairs.Add("-deviceId", _deviceId.ToString());
            }

            foreach (KeyValuePair<string, string> item in keyValuePairs)
            {
                vlues += item.Key + " " + QuoteArgument(item.Value) + " ";
            }

            return vlues.Trim();
        }

        /// <summary>
        /// Quotes one argument using the Windows command-line convention. Null, empty, or values
        /// with no whitespace or double quote are returned unchanged, so an empty value adds
        /// nothing after its key. Backslashes are doubled only before a quote or the closing quote:
        /// a "b" becomes "a \"b\"", and C:\my dir\ becomes "C:\my dir\\".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
            {
                return value;
            }

            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    // Backslashes are only counted here; how many are written depends on the
                    // character that follows them.
                    backslashes++;
                    continue;
                }

                if (c == '"')
                {
                    // Before a literal quote, each pending backslash is doubled and one more is
                    // added to escape the quote itself.
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }

                sb.Append(c);
                backslashes = 0;
            }

            // Trailing backslashes are doubled so that the closing quote is not escaped.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        private void ProcessInstaLLDebug()
        {
        }
        /// <summary>
        /// Decrypts the password with Utils.DecryptString, opens a session for that account, and
        /// starts the options command line with the session's token. It returns false when any
        /// credential is null or empty, or when no token is obtained.
        /// </summary>
        public bool StartLevel2Content(string userName, string domainName, string password, string options)
        {
            if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(domainName) && !string.IsNullOrEmpty(password))
            {

                string passwordDE = Utils.DecryptString(password);
                nint userAccountToken = Win32Interop.CreateNewSession(userName, passwordDE, domainName);
                if (userAccountToken != nint.Zero)
                {
                    return Win32Interop.StartProcessAsCurrentUser(
                            userAccountToken,
                            options,
                            null,
                            null,
                            true);
                }
            }
            return false;
        }

        /// <summary>
        /// Watchdog run every 15 seconds. A missing, unresponsive or exited welreTix.remote process,
        /// or an empty or unreadable process list, ends the session through Destructor.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Process[] processList = null;
            try
            {
                // If the process list cannot be read, it stays null and the session is ended
                // below.
                processList = Process.GetProcesses();
            }
            catch { }

            if (processList != null && processList.Length > 0)
            {
                // Matches by substring of the process name, so any process whose name contains
                // welreTix.remote counts as the agent.
                Process p = processList.FirstOrDefault(x => x.ProcessName.Contains("welreTix.remote"));
                if (p != null)
                {
                    // An agent that does not respond is killed and the session is ended; the
                    // return skips the exit check.
                    if (!p.Responding)
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch { }
                        finally
                        {
                            Events_RoomEndedHandle(null, null);
                        }

                        return;
                    }

                    // An agent that has exited also ends the session; the Kill attempt on it is
                    // expected to fail and is ignored.
                    if (p.HasExited)
                    {
                        try
                        {
                            p.Kill();
                        }
                        catch { }
                        finally
                        {
                            Events_RoomEndedHandle(null, null);
                        }
                    }

                }
                else
                {
                    // No agent process at all means the session is over.
                    Events_RoomEndedHandle(null, null);
                }
            }
            else
            {
                Events_RoomEndedHandle(null, null);
            }
        }

        /// <summary>
        /// Asks the server for a room. The session kind and the optional url are forwarded, and
        /// GetOptions calls it without a url.
        /// </summary>
        private async Task<RemoteRoom> GetRoom(Guid deviceId,
                                           Guid ticketId,
                                           bool isReboot,
                                           RemoteEnums.SessionsEnum? enums = null,
                                           string url = null)
        {
            return await GlobalData.Connection.GetRoom(new GetRoom
            {
                DeviceId = deviceId,
                TicketId = ticketId,
                IsReboot = isReboot,
                Session = enums,
            }, url);
        }

        private void Events_RoomOnErrorHandle(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A rejected room is handled like an ended room.
        /// </summary>
        private void Events_RoomRejectedHandle(object sender, EventArgs e)
        {
            Destructor();
        }

        private void Events_RoomEndedHandle(object sender, EventArgs e)
        {
            Destructor();
        }

        private void Events_RoomStartedHandle(object sender, EventArgs e)
        {
            // Only restarts the shared timer; the Elapsed handler is attached in
            // RemoteControllerInitialize.
            timer.Start();
        }

        /// <summary>
        /// Common end of every teardown path. The server update runs in the background and is not
        /// awaited, so Destructor returns before that call finishes. Stopping the static timer
        /// halts the watchdog for every controller, not only this one.
        /// </summary>
        public void Destructor()
        {
            _ = Task.Factory.StartNew(async () =>
            {
                return await GlobalData.Connection.UpdateDeviceRemoteUser(string.Empty);
            });

            _proccess?.Dispose();
            IsFree = true;
            timer.Stop();
            timer.Elapsed -= Timer_Elapsed;
        }

        /// <summary>
        /// Marks the watcher stopped and ends the tracked process, restoring the Remote Desktop
        /// setting if needed. Foreground sessions are logged off only when checkToKill is set and
        /// there were none at construction, so sessions that existed beforehand are kept. After
        /// that, every welreTix.remote process is killed.
        /// </summary>
        public void KillProcess(bool checkToKill = false)
        {
            Process[] processList = null;
            if (_proccess != null)
            {
                // The watcher is flagged before the tracked process is killed.
                _proccess.IsStoped = true;
            }
            if (Process is not null)
            {
                try
                {
                    Process.Refresh();
                    if (!this.Process.HasExited)
                    {
                        this.Process.Kill();
                        IsCanceled = true;
                    }
                    this.Process.Close();
                    this.Process = null;
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError("rem ex:" + ex.Message);
                }
            }

            // Restored only when TryAddRemote opened Remote Desktop for this session.
            if(!this._isToRemove)
            {
                this.AddToTSConnectionsRegistry();
            }

            if (!IsHasSessions && checkToKill)
            {
                List<ForeGroundSession> session1 = ForeGroundSession.GetSessions();
                if (session1 != null)
                {
                    // Linux sessions are ended by name, and Windows sessions by session id.
                    if (GlobalData.CurrentOS == OSType.Linux)
                    {
                        KillSessions.KillLinux(session1.Select(y =>
                        {
                            return y.Name;
                        }));
                    }
                    else
                    {
                        KillSessions.KillSelectedSessions(session1.Select(y =>
                        {
                            return y.SessionId;
                        }).ToList());
                    }
                }
            }
            

            try
            {
                // If the list cannot be read, processList stays null and Destructor is skipped.
                processList = Process.GetProcesses();
            }
            catch { }

            if (processList != null && processList.Length > 0)
            {
                // Every process whose name contains welreTix.remote is killed; a failure is logged
                // and the loop goes on.
                IEnumerable<Process> pList = processList.Where(x => x.ProcessName.Contains("welreTix.remote"));
                if (pList != null)
                {
                    foreach (Process p in pList)
                    {
                        if (p != null)
                        {
                            try
                            {
                                p.Kill();
                            }
                            catch (Exception ex)
                            {
                                GlobalData.logger.LogError("Kill Remote Process: " + ex);
                            }
                        }
                    }
                }
                // Runs only when the process list was read and was not empty.
                Destructor();
            }
        }

        /// <summary>
        /// Disposes only the watcher; it does not stop the timer, kill processes or reset IsFree.
        /// It returns false when disposal throws.
        /// </summary>
        public bool Stop()
        {
            try
            {
                _proccess?.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("RemoteController Stop ex: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// For the two background session kinds, it clears GlobalData.HasSession, ends the tracked
        /// process, restores Remote Desktop on Windows, and logs off foreground sessions when
        /// _isTest is false. For every session kind it then kills all agent processes and calls
        /// Destructor.
        /// </summary>
        internal void StopDevice()
        {
            if (this._session == RemoteEnums.SessionsEnum.BackGroundWithSessionForAgent ||
               this._session == RemoteEnums.SessionsEnum.GateWayBackgroundForBasicDevice)
            {
                GlobalData.HasSession = null;
                if (Process is not null)
                {
                    try
                    {
                        Process.Refresh();
                        if (!this.Process.HasExited)
                        {
                            this.Process.Kill();
                        }
                        this.Process.Close();
                        this.Process = null;
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.LogError("rem ex:" + ex.Message);
                    }
                }

                // Registry restoring happens only with the Windows command object, since
                // fDenyTSConnections is a Windows setting.
                if (!this._isToRemove && this._command is WindowsCommand)
                {
                    this.AddToTSConnectionsRegistry();
                }

                List<ForeGroundSession> session1 = ForeGroundSession.GetSessions();
                if (session1 != null && !_isTest)
                {
                    KillSessions.KillSelectedSessions(session1.Select(y =>
                    {
                        return y.SessionId;
                    }).ToList());
                }
            }

            Process[] processList = null;
            try
            {
                processList = Process.GetProcesses();
            }
            catch { }

            if (processList != null && processList.Length > 0)
            {
                IEnumerable<Process> pList = processList.Where(x => x.ProcessName.Contains("welreTix.remote"));
                if (pList != null)
                {
                    foreach (Process p in pList)
                    {
                        if (p != null)
                        {
                            try
                            {
                                p.Kill();
                            }
                            catch (Exception ex)
                            {
                                GlobalData.logger.LogError("Kill Remote Process: " + ex);
                            }
                        }
                    }
                }
                Destructor();
            }
        }

        /// <summary>
        /// Checks every 10 seconds and logs the exit code once the Process field has exited. The
        /// field must not be null when this runs.
        /// </summary>
        async Task GetTask()
        {
            while (!this.Process.HasExited)
            {
                await Task.Delay(10000);
                this.Process.Refresh();
                if (this.Process.HasExited)
                {
                    GlobalData.logger.LogError("created task error at " + this.Process.ExitCode.ToString());
                }
            }
        }

        /// <summary>
        /// Starts the agent with an empty password, so no -pwd flag is sent. v1, v2 and v3 map to
        /// isReboot, isFileTransfer and isBasic. When a user is given, it waits up to 2 minutes in
        /// 100 ms steps for SendStartTicketRep, and returns true only if IsSessionStarted became
        /// true in that time.
        /// </summary>
        internal async Task<bool> RemoteControllerInitializeDevice(RemoteEnums.SessionsEnum session, Guid deviceId, Guid ticketId, Guid guid, bool v1, bool v2, string url, bool v3, string user = null)
        {
            if (await this.RemoteControllerInitialize(session, deviceId, ticketId, guid, v1, v2, "", url, v3))
            {
                // Recording the user makes HasUser return true.
                _username = user;
                IsSessionStarted = null;
                var src = new CancellationTokenSource();
                src.CancelAfter(new TimeSpan(0, 2, 0));

                if (user != null)
                {
                    while (!IsSessionStarted.HasValue && !src.IsCancellationRequested)
                    {
                        await Task.Delay(100);
                    }
                    return IsSessionStarted.HasValue && IsSessionStarted.Value;
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The argument is ignored: the start flag is always set to true.
        /// </summary>
        internal async Task SendStartTicketRep(bool v)
        {
            IsSessionStarted = true;
        }

        /// <summary>
        /// Lists login sessions with loginctl and, for each line whose second column equals user,
        /// asks loginctl for that session's Type. It returns true for an x11 or wayland session and
        /// false when none is found.
        /// </summary>
        private bool HasGraphicalSession(string user)
        {
            foreach (var line in Run("loginctl", "list-sessions --no-legend").Split('\n'))
            {
                var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length >= 2 && parts[1] == user)
                {
                    string info = Run("loginctl", $"show-session {parts[0]} -p Type");

                    if (info.Contains("x11", StringComparison.OrdinalIgnoreCase) ||
                        info.Contains("wayland", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Starts the command without a shell and returns its standard output, trimmed. ReadToEnd
        /// blocks until the process closes its output.
        /// </summary>
        private static string Run(string cmd, string args)
        {
            var psi = new ProcessStartInfo(cmd, args)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            using var p = Process.Start(psi);
            return p.StandardOutput.ReadToEnd().Trim();
        }

        /// <summary>
        /// Stores the end flag given by the caller.
        /// </summary>
        internal async Task SendEndTicket(bool v)
        {
            IsSessionEnded = v;
        }

        /// <summary>
        /// Builds the agent options, then asks the command object to create a visible session for
        /// the account. A null result means the request was accepted: after 10 seconds it checks
        /// every 100 ms, for up to 2 minutes, for a session with that user name. It returns null on
        /// success, "room null" when there is no room, "Timeout ex" when the session never appears,
        /// or the command's own message.
        /// </summary>
        internal async Task<string> GetSessionsTask(string uname,
                                                    string domainname,
                                                    string pwd,
                                                    RemoteEnums.SessionsEnum session,
                                                    Guid deviceId,
                                                    Guid ticketId,
                                                    Guid userId,
                                                    bool isReboot,
                                                    bool isFileTransfer,
                                                    string pwddata = null,
                                                    string url = null,
                                                    bool isBasic = false,
                                                    string username = null)
        {
            string option = await this.GetOptions(session,
                                                deviceId,
                                                ticketId,
                                                userId,
                                                isReboot,
                                                isFileTransfer,
                                                pwddata,
                                                url,
                                                isBasic,
                                                username);

            if(option == null)
            {
                return "room null";
            }

            string value = this._command.CreateNewVisibleSession(uname,
                                              domainname,
                                              pwd,
                                              option);

            if(value == null)
            {
                await Task.Delay(10000);
                var src = new CancellationTokenSource();
                src.CancelAfter(new TimeSpan(0, 2, 0));
                while (!src.Token.IsCancellationRequested)
                {
                    List<ForeGroundSession> sessions = ForeGroundSession.GetSessions();
                    if (sessions != null && sessions.Count > 0)
                    {
                        GlobalData.logger.LogError("sess data " + JsonConvert.SerializeObject(sessions));
                        // Only the session name is lowercased, so uname must be passed in lower
                        // case to match.
                        if(sessions.Any(y => y.Name.ToLower() == uname))
                        {
                            return null;
                        }
                    }

                    await Task.Delay(100);
                }
                return $"Timeout ex";
            }
            else
            {
                return value;
            }
            
        }

        /// <summary>
        /// Builds the same kind of argument string as RemoteControllerInitialize but does not start
        /// anything. It returns null when no room is obtained; it sets IsFree to false and does not
        /// reset it.
        /// </summary>
        private async Task<string> GetOptions(RemoteEnums.SessionsEnum session,
                                                    Guid deviceId,
                                                    Guid ticketId,
                                                    Guid userId,
                                                    bool isReboot,
                                                    bool isFileTransfer,
                                                    string pwd = null,
                                                    string url = null,
                                                    bool isBasic = false,
                                                    string username = null)
        {
            GlobalData.logger.LogInformation("RemoteControllerInitialize pwd " + (string.IsNullOrEmpty(pwd) ? "empty" : "set"));
            IsFree = false;
            _deviceId = deviceId;
            _ticketId = ticketId;
            _session = session;
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            pairs.Add("-deviceId", deviceId.ToString());
            pairs.Add("-ticketId", ticketId.ToString());
            if (!string.IsNullOrEmpty(pwd))
            {
                pairs.Add("-pwd", pwd);
            }
            RemoteRoom room = null;

            if (!isBasic)
            {
                room = await GetRoom(deviceId, ticketId, isReboot, session);
            }
            else
            {
                room = await GlobalData.remoteRestClient.GetRoomForBasicDevice(deviceId, ticketId, isReboot, session);
            }
            if (room != null)
            {
                List<ForeGroundSession> session1 = ForeGroundSession.GetSessions();
                _shouldStopped = (session1 == null || session1.Count > 0);

                if (room.UserId != null)
                {
                    pairs.Add("-userId", room.UserId.Value.ToString());
                }
                else
                {
                    pairs.Add("-userId", userId.ToString());
                }
                pairs.Add("-isReconnect", isReboot.ToString());
                pairs.Add("-url", room.Url);
                pairs.Add("-session", session.ToString());
                pairs.Add("-transfer", isFileTransfer.ToString());

                // Unlike RemoteControllerInitialize, this always probes for the gateway port and
                // never uses the AMT version check.
                if (session == RemoteEnums.SessionsEnum.GateWayBackgroundForBasicDevice)
                {
                    pairs.Add("-port", await FindPort(url));
                    pairs.Add("-urls", url);
                }
                else
                {
                    pairs.Add("-port", room.Port.ToString());
                }
                string values = "";

                // Always uses the single-dash keys, whatever the platform.
                foreach (KeyValuePair<string, string> item in pairs)
                {
                    values += item.Key + " " + QuoteArgument(item.Value) + " ";
                }
                return values;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Tries a TCP connection to port 16994 and then to 16995, each with a 10-second timeout,
        /// and returns the first port that connects. If neither does, it returns "5900".
        /// IPAddress.Parse runs inside each try block, so a host name or a null address also ends
        /// in "5900".
        /// </summary>
        private async Task<string> FindPort(string addtress)
        {
            System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient();
            var src = new CancellationTokenSource();
            src.CancelAfter(new TimeSpan(0, 0, 10));

            try
            {
                await client.ConnectAsync(new System.Net.IPEndPoint(System.Net.IPAddress.Parse(addtress), 16994), src.Token);
                return 16994.ToString();
            }
            catch (Exception erx)
            {
                client = new System.Net.Sockets.TcpClient();
                Console.WriteLine("tcp client err " + erx.Message);

                src = new CancellationTokenSource();
                src.CancelAfter(new TimeSpan(0, 0, 10));

                try
                {
                    await client.ConnectAsync(new System.Net.IPEndPoint(System.Net.IPAddress.Parse(addtress), 16995), src.Token);
                    return 16995.ToString();
                }
                catch(Exception ec)
                {
                    client = new System.Net.Sockets.TcpClient();
                    Console.WriteLine("tcp client 16995 err " + ec.Message);
                    return 5900.ToString();
                }
            }
        }

        /// <summary>
        /// True once RemoteControllerInitializeDevice has succeeded with a non-null user.
        /// </summary>
        internal bool HasUser()
        {
            return this._username != null;
        }
    }
}
