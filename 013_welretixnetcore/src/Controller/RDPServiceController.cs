using welreTix.netcore.Data.RemoteObjects.BackGroundModels;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller
{
    public partial class RDPServiceController
    {
        /// <summary>
        /// Service credentials, held so that a restart can pass the same arguments again and the
        /// session lookup can match the user name.
        /// </summary>
        RoomService? _roomService = null;
        /// <summary>
        /// Counts restarts triggered through StartedMessage. After 3, any further message ends the
        /// wait with failure.
        /// </summary>
        int _newStartedCount = 0;
        string? _started = "";
        bool _isStartedGetValue = false;
        /// <summary>
        /// Tri-state outcome that Init and Check poll: null means still waiting, true means the
        /// user's RDP session was found, false means start-up failed.
        /// </summary>
        bool? _startedEx = null;
        uint _session = 0;
        string _serviceName = "";
        CancellationTokenSource _tokenOverlay = new CancellationTokenSource();
        CancellationTokenSource _tokenService = new CancellationTokenSource();
        public event EventHandler? Exit;
        /// <summary>
        /// Holds the status the helper service reports back. Setting it also drives the start-up
        /// state machine.
        /// </summary>
        public string? StartedMessage
        {
            get
            {
                return _started;
            }
            set
            {
                // A null report means the service started. Look for the user's RDP session for up
                // to 2 minutes, polling once a second.
                if (value == null)
                {
                    if (!_isStartedGetValue)
                    {
                        Task.Factory.StartNew(async () =>
                        {
                            _tokenService = new CancellationTokenSource();
                            _tokenService.CancelAfter(new TimeSpan(0, 2, 0));
                            while (!IsSessionGetted() && !_tokenOverlay.IsCancellationRequested && !_tokenService.IsCancellationRequested)
                            {
                                await Task.Delay(1000);
                            }
                            // _startedEx is set on both paths (true on a match, false otherwise), so a timeout or cancellation
                            // does not leave waiters in Init or Check spinning. Only the timeout
                            // path clears _isStartedGetValue.
                            if (!_tokenOverlay.IsCancellationRequested && !_tokenService.IsCancellationRequested)
                            {
                                _startedEx = true;
                            }
                            else
                            {
                                _isStartedGetValue = false;
                                _startedEx = false;
                            }
                        });
                    }
                }
                else if (value == "newCred")
                {
                    _startedEx = false;
                }
                else if (_newStartedCount < 3)
                {
                    _newStartedCount++;
                    Task.Factory.StartNew(async () =>
                    {
                        await RestartService();
                    });

                }
                else
                {
                    _startedEx = false;
                }
                // Stored after the branch logic, so the getter returns the latest report even
                // while a restart is still running.
                _started = value;
            }
        }

        /// <summary>
        /// On a match, stores the session id that StartProcess launches into. Only RDP sessions
        /// whose name equals the credential name count.
        /// </summary>
        private bool IsSessionGetted()
        {
            var sessions = ForeGroundSession.GetSessions();
            if (sessions != null)
            {
                ForeGroundSession? ses = (from y in sessions where (y.IsRdp && y.Name == _roomService?.Name) select y).FirstOrDefault();
                if (ses != null)
                {
                    _session = ses.SessionId;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Keeps the service running until cancelled
        /// </summary>
        public async Task Check()
        {
            ServiceController? scServices;
            try
            {
                scServices = ServiceController.GetServices().FirstOrDefault(y => y.ServiceName == _serviceName);
            }
            catch
            {

                return;
            }
            if (scServices != null)
                while (!_tokenOverlay.IsCancellationRequested)
                {
                    try
                    {
                        scServices.Refresh();
                    }
                    catch { }

                    if (scServices.Status != ServiceControllerStatus.Running)
                    {
                        int cnt = 0;
                        cnt = 0;
                        while (cnt < 3)
                        {
                            await Task.Delay(2000);
                            try
                            {
                                scServices.Refresh();
                            }
                            catch { }
                            if (scServices.Status == ServiceControllerStatus.Running)
                                break;
                            cnt++;
                        }
                        if (cnt >= 3 && !_tokenOverlay.IsCancellationRequested)
                        {
                            // Reset before restarting, so the 30-second wait below only sees the
                            // outcome reported for this restart.
                            _startedEx = null;
                            await RestartService();
                            _tokenService = new CancellationTokenSource();
                            _tokenService.CancelAfter(new TimeSpan(0, 0, 30));
                            while (!_tokenService.IsCancellationRequested && _startedEx == null)
                            {
                                await Task.Delay(1000);
                            }
                            // A restart that reports no success within 30 seconds stops the
                            // service and raises Exit.
                            if (_startedEx != null && (bool)_startedEx)
                                StartProccess();
                            else
                            {
                                await Stop();
                                Exit?.Invoke(null, null);
                            }
                        }
                    }
                }
        }
        /// <summary>
        /// Blocks until the service reports Stopped, with no time limit. A service that never stops
        /// keeps this awaiting.
        /// </summary>
        private async Task Stop()
        {
            ServiceController? scServices = null;
            try
            {
                scServices = ServiceController.GetServices().FirstOrDefault(y => y.ServiceName == _serviceName);
            }
            catch (Exception e)
            {
                GlobalData.logger?.LogError("start service ex:" + e.Message);
            }
            if (scServices != null && scServices.Status != ServiceControllerStatus.Stopped)
            {
                try
                {
                    scServices.Stop();
                }
                catch { }
                while (scServices.Status != ServiceControllerStatus.Stopped)
                {

                    await Task.Delay(1000);
                    scServices.Refresh();
                }
            }
        }

        /// <summary>
        /// Cancels the tokens before stopping the service. Otherwise Check would see the stop as a
        /// failure and restart the service. The registry is restored last, after the service is
        /// down.
        /// </summary>
        public async Task<bool> Close()
        {

            _tokenOverlay.Cancel();
            _tokenService.Cancel();

            await Stop();
            DissallowRegistry();
            return true;
        }
        /// <summary>
        /// Returns true only when the service started, the user's RDP session appeared, and the
        /// session tool launched. Otherwise the registry is put back through CheckProccess(ses,
        /// false) or left as is, depending on the failure path.
        /// </summary>
        public async Task<bool> Init(string dName, string name, string password, SessionsEnum ses)
        {
            int count = 0;
            _startedEx = null;
            _tokenOverlay = new CancellationTokenSource();
            _tokenService = new CancellationTokenSource();
          
            try
            {
             
                // Opens the registry for RDP and starts TermService. An exception here means the
                // registry could not be changed.
                await CheckProccess(ses, true);
            }
            catch
            {
                return false;
            }


            _roomService = new RoomService() { DomainName = dName, Name = name, Password = password };
            // Up to 3 start attempts. Each one can wait up to 30 seconds for a stop and 30 seconds
            // for a start.
            while (!_tokenOverlay.IsCancellationRequested && count < 3)
            {
                if (await StartService())
                    break;
                count++;
            }
            if (!_tokenOverlay.IsCancellationRequested && count < 3)
            {
                // Waits for the StartedMessage setter to resolve _startedEx. Without a report from
                // the service, only Close ends this loop.
                while (!_tokenOverlay.IsCancellationRequested && _startedEx == null)
                {
                    await Task.Delay(10);
                }
                if (!_tokenOverlay.IsCancellationRequested)
                {
                    if (_startedEx == true)
                    {
                        var res = StartProccess();
                        if (res)
                        {
                            _ = Task.Factory.StartNew(async () =>
                            {
                                await Check();
                            });
                            return (true);
                        }
                        else
                        {
                            await CheckProccess(ses, false);
                            return (false);
                        }
                    }
                    else
                        return (false);
                }
                else
                    return (false);
            }
            else
                return (false);
        }

        /// <summary>
        /// start=true opens RDP and starts TermService, and restores the registry if the service
        /// does not come up. start=false only restores the registry. The return value is the result
        /// of that last registry step.
        /// </summary>
        private async Task<bool> CheckProccess(SessionsEnum ses, bool start)
        {
            if (start)
            {
                // A registry failure throws instead of returning false, so Init can tell it apart
                // from a service failure.
                if (AllowingRegistry())
                {
                    var res = await StartTermService();
                    // A null result, meaning TermService did not reach Running within 20 seconds,
                    // counts as failure.
                    if (res != null && (bool)res)
                    {
                        return true;
                    }
                    else
                        return DissallowRegistry();
                }
                else
                {
                    GlobalData.logger?.LogError("error ");
                    throw new Exception();
                }
            }
            else
                return DissallowRegistry();
        }
        /// <summary>
        /// Locked-down state: one session per user, inbound RDP denied, app allow list enforced.
        /// Returns true only if both keys were written.
        /// </summary>
        private bool DissallowRegistry()
        {
            RegistryKey? key = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Terminal Server", true);
            }
            catch (Exception e)
            {
                GlobalData.logger?.LogError(" DenyRegistrye to sget ex:" + e.Message);
            }
            if (key != null)
            {
                try
                {
                    key.SetValue("fSingleSessionPerUser", 1, RegistryValueKind.DWord);
                    key.SetValue("fDenyTSConnections", 1, RegistryValueKind.DWord);
                }
                catch (Exception ex)
                {
                    GlobalData.logger?.LogError(" DenyRegistry  to sget ex:" + ex.Message);
                    return false;
                }
                try
                {
                    key.Close();
                }
                catch (Exception r)
                {
                    GlobalData.logger?.LogError("  DenyRegistry close ex:" + r.Message);
                }

                key = null;
                try
                {
                    key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion\\Terminal Server\\TSAppAllowList", true);
                }
                catch (Exception e)
                {
                    GlobalData.logger?.LogError("DenyRegistry ex" + e.Message);
                    return false;
                }
                try
                {
                    key.SetValue("fDisabledAllowList", 0, RegistryValueKind.DWord);
                    key.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    GlobalData.logger?.LogError("DenyRegistry close ex" + ex.Message);
                }

            }
            return false;

        }
        /// <summary>
        /// Reverses DissallowRegistry: several sessions per user, RDP connections allowed, allow
        /// list disabled. A failure can leave the first key changed and the second not.
        /// </summary>
        public bool AllowingRegistry()
        {
            RegistryKey? key = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Terminal Server", true);
            }
            catch (Exception e)
            {
                GlobalData.logger?.LogError("SetDenyConnectionToTrue ex" + e.Message);
                return false;
            }
            if (key != null)
            {
                try
                {
                    key.SetValue("fSingleSessionPerUser", 0, RegistryValueKind.DWord);
                    key.SetValue("fDenyTSConnections", 0, RegistryValueKind.DWord);
                }
                catch (Exception ex)
                {
                    GlobalData.logger?.LogError("fSingleSessionPerUser ex" + ex.Message);
                    return false;
                }
                key.Close();
                key = null;
                try
                {
                    key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows NT\\CurrentVersion\\Terminal Server\\TSAppAllowList", true);
                }
                catch (Exception e)
                {
                    GlobalData.logger?.LogError("SetDenyConnectionToTrue ex" + e.Message);

                    return false;
                }
                try
                {
                    key.SetValue("fDisabledAllowList", 1, RegistryValueKind.DWord);
                }
                catch (Exception ex)
                {
                    GlobalData.logger?.LogError("fDisabledAllowList ex" + ex.Message);
                    return false;
                }
                try {
                    key.Close();
                    return true;
                } catch (Exception ex)
                {
                    GlobalData.logger?.LogError("Allowing close ex" + ex.Message);
                    return false;
                }
                
            }
            else
                return false;
        }

        /// <summary>
        /// Returns true when TermService is running, null when it was started but not Running after
        /// 20 seconds, and false when it was not found.
        /// </summary>
        public async Task<bool?> StartTermService()
        {
            ServiceController? scServices = null;
            try
            {
                scServices = ServiceController.GetServices().FirstOrDefault(y => y.ServiceName.ToLower() == "termservice");
            }
            catch (Exception e)
            {
                GlobalData.logger?.LogError(" StartTermService   not found ex:" + e.Message);
                return false;
            }
            RegistryKey? key = null;
            try
            {
                key = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\Terminal Server", true);
            }
            catch (Exception e)
            {

            }
            if (scServices != null && scServices.Status != ServiceControllerStatus.Running)
            {
                if (key != null)
                {
                    // Started through "net start" in a separate process that is not awaited. Only
                    // the WaitForStatus below shows whether it came up.
                    ExecuteCommand("net start termservice /y");
                    try
                    {
                        key.SetValue("fSingleSessionPerUser", 0, RegistryValueKind.DWord);
                        key.SetValue("fDenyTSConnections", 0, RegistryValueKind.DWord);
                    }
                    catch (Exception e)
                    {

                    }
                    key.Close();
                    try
                    {
                        scServices.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 20));
                    }
                    catch { }
                    return scServices.Status == ServiceControllerStatus.Running ? true : null;
                }
                else
                    key.Close();
            }
            else if (scServices != null)
            {
                try
                {
                    key.SetValue("fSingleSessionPerUser", 0, RegistryValueKind.DWord);
                    key.SetValue("fDenyTSConnections", 0, RegistryValueKind.DWord);
                }
                catch (Exception e)
                {

                }
                key.Close();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns only whether cmd.exe was launched. The command's own exit code is never seen.
        /// </summary>
        bool ExecuteCommand(string command)
        {
            bool ret;
            using (var process = new Process())
            {
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.Arguments = "/c " + command;
                ret = process.Start();
            }
            return ret;
        }
        /// <summary>
        /// Clears _isStartedGetValue so the next null report starts a new session search.
        /// </summary>
        private async Task<bool> StartService()
        {
            _isStartedGetValue = false;
            ServiceController? scServices;
            try
            {
                scServices = ServiceController.GetServices().FirstOrDefault(y => y.ServiceName == _serviceName);
            }
            catch (Exception e)
            {
                GlobalData.logger?.LogError("start service ex:" + e.Message);
                return false;
            }
            if (scServices != null)
            {
                // A running instance is stopped first, so the new credentials reach the service
                // through its start arguments.
                if (scServices.Status == ServiceControllerStatus.Running)
                {
                    try
                    {
                        scServices.Stop();
                    }
                    catch (Exception e)
                    {
                        GlobalData.logger?.LogError("start service running ex:" + e.Message);
                        return false;
                    }
                    CancellationTokenSource cancellation = new CancellationTokenSource();
                    cancellation.CancelAfter(new TimeSpan(0, 0, 30));

                    try
                    {
                        scServices.Refresh();
                    }
                    catch (Exception e)
                    {
                        GlobalData.logger?.LogError("start service refresh ex:" + e.Message);

                        return false;
                    }
                    while (!_tokenOverlay.IsCancellationRequested && !cancellation.IsCancellationRequested && scServices.Status != ServiceControllerStatus.Stopped)
                    {
                        await Task.Delay(50);
                        try
                        {
                            scServices.Refresh();

                        }
                        catch (Exception e)
                        {
                            GlobalData.logger?.LogError("start service refresh ex:" + e.Message);

                            return false;
                        }
                    }
                    if (scServices.Status != ServiceControllerStatus.Stopped)
                    {
                        if (cancellation.IsCancellationRequested)
                        {
                            GlobalData.logger?.LogError("start service cant stoped");
                            return false;

                        }
                        else
                            return false;
                    }

                }

                try
                {
                    // Argument order is name, domain, password. _roomService is set in Init before
                    // this runs.
                    scServices.Start(new string[] { _roomService!.Name!, _roomService!.DomainName!, _roomService!.Password! });
                }
                catch (Exception e)
                {
                    GlobalData.logger?.LogError("start service start ex:" + e.Message);
                    return false;
                }
                CancellationTokenSource cancellation2 = new CancellationTokenSource();
                cancellation2.CancelAfter(new TimeSpan(0, 0, 30));
                while (!_tokenOverlay.IsCancellationRequested && !cancellation2.IsCancellationRequested && scServices.Status != ServiceControllerStatus.Running)
                {
                    await Task.Delay(50);
                    try
                    {
                        scServices.Refresh();
                    }
                    catch (Exception e)
                    {
                        GlobalData.logger?.LogError("start service refresh ex:" + e.Message);

                        return false;
                    }
                }
                // A cancelled _tokenOverlay ends the wait without failing, so true can come back
                // while the service is not Running.
                if (cancellation2.IsCancellationRequested && scServices.Status != ServiceControllerStatus.Running)
                {

                    return false;
                }

                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Same steps as StartService, but every failure goes to StartedMessage instead of a return
        /// value. That feeds the setter, which counts it toward the 3-restart limit.
        /// </summary>
        private async Task RestartService()
        {
            _isStartedGetValue = false;

            ServiceController? scServices = null;
            try
            {
                scServices = ServiceController.GetServices().FirstOrDefault(y => y.ServiceName == _serviceName);
            }
            catch (Exception e)
            {
                StartedMessage = e.Message;
            }
            if (scServices != null)
            {
                if (scServices.Status == ServiceControllerStatus.Running)
                {
                    try
                    {
                        scServices.Stop();
                    }
                    catch (Exception e)
                    {
                        StartedMessage = e.Message;

                        return;
                    }
                    CancellationTokenSource cancellation = new CancellationTokenSource();
                    cancellation.CancelAfter(new TimeSpan(0, 0, 30));

                    try
                    {
                        scServices.Refresh();
                    }
                    catch (Exception e)
                    {
                        StartedMessage = e.Message;

                        return;
                    }
                    while (!_tokenOverlay.IsCancellationRequested && !cancellation.IsCancellationRequested && scServices.Status != ServiceControllerStatus.Stopped)
                    {
                        await Task.Delay(50);
                        try
                        {
                            scServices.Refresh();

                        }
                        catch (Exception e) { StartedMessage = e.Message; return; }
                    }
                    if (scServices.Status != ServiceControllerStatus.Stopped)
                    {
                        if (cancellation.IsCancellationRequested)
                        {
                            StartedMessage = "cant stoped";
                            // A service that will not stop is terminal. With the count at its
                            // limit, the next report ends with failure.
                            _newStartedCount = 3;


                        }
                        return;
                    }

                }

                try
                {
                    scServices.Start(new string[] { _roomService!.Name!, _roomService!.DomainName!, _roomService!.Password! });
                }
                catch (Exception e)
                {
                    StartedMessage = e.Message;

                    return;
                }
                CancellationTokenSource cancellation2 = new CancellationTokenSource();
                cancellation2.CancelAfter(new TimeSpan(0, 0, 30));
                while (!_tokenOverlay.IsCancellationRequested && !cancellation2.IsCancellationRequested && scServices.Status != ServiceControllerStatus.Running)
                {
                    await Task.Delay(50);
                    try
                    {
                        scServices.Refresh();
                    }
                    catch (Exception e) { StartedMessage = e.Message; return; }
                }
                if (cancellation2.IsCancellationRequested && scServices.Status != ServiceControllerStatus.Running)
                {
                    StartedMessage = "Try to reboot";
                }
            }
            else
                StartedMessage = "null";
        }

        /// <summary>
        /// Starts the remote helper for the room the service was set up with.
        /// </summary>
        private bool StartProccess()
        {
            if (_roomService == null)
            {
                return false;
            }
            return StartProcess(_roomService.DeviceId, _roomService.TaskId, _roomService.UserId, _roomService.Url, _roomService.Port, _roomService.Sessions);
        }

        /// <summary>
        /// Builds "key value " pairs joined by spaces. For example, port 3389 adds "-port 3389 ".
        /// The command line is the agent path, then these pairs, launched in the session stored by
        /// IsSessionGetted.
        /// </summary>
        public bool StartProcess(Guid deviceId, Guid ticketId, string userId, string url, int port, Data.RemoteObjects.RemoteEnums.SessionsEnum sessions = Data.RemoteObjects.RemoteEnums.SessionsEnum.Background)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            String arg = "";



            args.Add("-deviceId", deviceId.ToString());
            args.Add("-ticketId", ticketId.ToString());
            args.Add("-userId", userId.ToString());
            args.Add("-isReconnect", false.ToString());
            args.Add("-url", url);
            args.Add("-session", sessions.ToString());
            args.Add("-port", port.ToString());

            args.Add("-transfer", false.ToString());
            args.Add("-isForeground", true.ToString());
            foreach (var ar in args)
            {
                arg += ar.Key + " " + ar.Value + " ";
            }
           

            // Any launch exception is reported as false.
            try
            {
                GlobalData.logger?.LogDebug("data opt" + GlobalData.PATH_AGENT_REMOTE + " " + arg);

                return BackgroundControl.SessionHandle.StartSession(_session, GlobalData.PATH_AGENT_REMOTE + " " + arg);

            }
            catch
            {

                return false;
            }



        }
    }
}
