/*
 * Runs a TCP listener that accepts device connections, wraps each accepted socket in a
 * ConnectionsClass and tracks them in the shared Connections list. StartConnect must run first: it
 * creates the cancellation source and the list, opens a firewall port, creates the listening
 * socket and calls StartReceive, which starts a keep-alive loop, binds, listens and begins a
 * self-renewing accept chain through Accept and OnAccept. ChechHeartBeat then loops every 15
 * minutes, tallying connection counters, stopping connections not seen for 15 minutes and filing
 * incidents. ChangeState forwards a gateway state to every connection, and for change-gateway,
 * restart and stop it also closes the listener and removes the firewall rule. The accept tasks,
 * the heartbeat loop and the state-change handler all read or modify Connections.
 */
using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.Data.RemoteObjects.Signalling;
using welreTix.netcore.Data.RemoteObjects.WebSocketsModel;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.FireWall;
using welreTix.netcore.Enum;
using welreTix.netcore.Instance.SocketInstance.SocketClient.Commands;
using welreTix.netcore.WebAPI;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Instance.SocketInstance.SocketClient
{
    public class SocketServer
    {
        private bool? _authintificated;

        /// <summary>
        /// OnAccept checks only whether this is non-null, and passes that as the second argument of
        /// each connection's StartReceive; GetCertificate returns it as the base X509Certificate
        /// type.
        /// </summary>
        private System.Security.Cryptography.X509Certificates.X509Certificate2 _cerificate;

        private Socket _serverSocket;
        /// <summary>
        /// Assigned only in StartReceive, and only when the OS is Windows; the keep-alive loop
        /// calls KeepAlive on it.
        /// </summary>
        private ISockets _socketCommand;
        /// <summary>
        /// The listening socket: created in StartConnect, then bound, listened and accepted on in
        /// StartReceive, and disposed and closed by Stop and by the change-gateway and restart
        /// branches of ChangeState.
        /// </summary>
        private Socket _interimSocket;
        /// <summary>
        /// Replaced on every StartConnect and cancelled only by the restart branch of ChangeState;
        /// the heartbeat and keep-alive loops check it only between 15-minute delays, so a cancel
        /// takes effect after the current delay ends.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        private TaskFactory _taskFactory;
        /// <summary>
        /// Created by SetFirewall; the shutdown paths call RemovePortRule through ?. so they do not
        /// throw when no firewall object exists.
        /// </summary>
        private FirewallWindows _firewall;
        /// <summary>
        /// Replaced with an empty list on every StartConnect, appended to from accept tasks, and
        /// pruned by the heartbeat loop.
        /// </summary>
        public List<ConnectionsClass> Connections { get; set; }

        public string Error { get; internal set; }

        private string x_509File = Path.Combine(GlobalData.PATH_AGENT_HOME, "websocket.cert");

        public System.Security.Authentication.SslProtocols EnabledSslProtocols { get; private set; }

        public StopGatewayEnum StopMessage { get; internal set; }

        internal System.Security.Cryptography.X509Certificates.X509Certificate GetCertificate()
        {
            return _cerificate;
        }
        
        /// <summary>
        /// Requires SubExtentionText to parse as a GUID naming the base device, then fetches a room
        /// for the task; when a connection for that device is already running it clears
        /// WaitingToConnect and builds a RemoteEmiterSocket from the reply. Every path returns
        /// false.
        /// </summary>
        public async Task<bool> CreateRemoteConnection(TaskEventDto task, RemoteEnums.SessionsEnum session)
        {
            if (task.SubExtentionText != null
                && Guid.TryParse(task.SubExtentionText, out Guid baseDeviceId)
                )
            {
                var vReply = await GlobalData.remoteRestClient.GetRoom(task.EventReferenceId.Value, task.RefTaskId, false, session);
                if (vReply != null)
                {
                    // A connection counts as running only if it already holds at least one socket.
                    var AlreadyRunning = Connections.FirstOrDefault(y => y.DeviceId == baseDeviceId && y.Sockets.Count > 0);
                    if (AlreadyRunning != null)
                    {
                        AlreadyRunning.WaitingToConnect = null;
                        // The constructor is called only for its side effects; the instance is not
                        // kept.
                        new RemoteEmiterSocket(vReply);
                        return false;
                    }
                }
                return false;
            }
            return false;
        }

        public event EventHandler<Data.RemoteObjects.Signalling.ErrorEventArgs> Ended;

        public SocketServer()
        {
        }

        public async Task<ISocketCommand> CreateBasicDeviceConnection()
        {
            throw new Exception();
        }

        internal async Task<bool> StartConnect(string scheme = "ws", int port = 80, string url = "0.0.0.0")
        {
            IPAddress iPAddress = null;
            // A fresh source is created here, so a restart after the restart branch cancelled the
            // old token gets an uncancelled token and an empty Connections list.
            _tokenSource = new CancellationTokenSource();
            _taskFactory = new TaskFactory(_tokenSource.Token);
            Connections = new List<ConnectionsClass>();

            try
            {
                iPAddress = IPAddress.Parse(url);
            }
            catch (Exception ex1)
            {
                GlobalData.logger.LogDebug("Socket server ip parse ex:" + ex1.Message);
                return false;
            }

            // The firewall rule is inserted before the socket exists; SetFirewall returns false on
            // every non-Windows OS, so the server does not start there.
            if (!SetFirewall(port))
                return false;

            // The address family follows the parsed url, so an IPv6 address string produces an
            // IPv6 socket.
            _interimSocket = new Socket(iPAddress.AddressFamily, SocketType.Stream, ProtocolType.IP);
            // A time-to-live of 1 keeps outgoing IP packets from crossing more than one hop.
            _interimSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, 1);
            if (await StartReceive(port, url))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Each pass sums and then resets every connection's Worked and NotWorking counters. It
        /// builds heartbeat entries for connections whose TimeStamp is under 15 minutes old, and
        /// stops older ones, removing them when Stop returns an empty string and otherwise
        /// recording an OfflineDeviceError.
        /// </summary>
        public async Task ChechHeartBeat()
        {
            while (!_tokenSource.Token.IsCancellationRequested)
            {
                /////getting heartbeat
                DateTime vDateNow = DateTime.Now;
                List<HeadHeartBeatData> heartBeatDatas = new List<HeadHeartBeatData>();
                List<OfflineDeviceError> errors = new List<OfflineDeviceError>();
                int worked = 0;
                int notWorked = 0;
                for (int cnt = 0; cnt < Connections.Count; cnt++)
                {
                    notWorked += Connections[cnt].NotWorking;
                    worked += Connections[cnt].Worked;
                    Connections[cnt].NotWorking = 0;
                    Connections[cnt].Worked = 0;
                    if ((vDateNow - Connections[cnt].TimeStamp).TotalMinutes < 15)
                    {
                        HeadHeartBeatData vDeviceState = new HeadHeartBeatData();
                        // IsOnline is the inverse of IsLocal; on the next line IsRemoteActive is
                        // true when the connection holds fewer than two sockets, because
                        // ElementAtOrDefault(1) then returns null.
                        vDeviceState.IsOnline = !Connections[cnt].IsLocal;
                        //True if AnyDesk or the device itself is remote ctrl.
                        vDeviceState.IsRemoteActive = Connections[cnt].Sockets.ElementAtOrDefault(1) == null;
                        //This indicates if the remotecontrol daemons are running or listening or the agent itself supports remote control.
                        //if true datatransfer is enabled somehow.
                        vDeviceState.IsRemoteAvailable = true;
                        //if the remote services are running of if your windows device is able to share its screen like AnyDesk.
                        vDeviceState.AreRemoteServicesActive = true;
                        //DeviceId public key should do both: setting targetId and identify target in datatransfer process.
                        vDeviceState.DeviceGuid = Connections[cnt].DeviceId;
                        // Unix seconds; the rhythm of 900 seconds matches the loop's 15-minute
                        // delay.
                        vDeviceState.HeartBeat = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                        vDeviceState.HeartBeatRhythm = 15 * 60;
                        heartBeatDatas.Add(vDeviceState);
                    }
                    else
                    {
                        // Connection Stop reports failure as a non-empty string; null or empty
                        // means it stopped.
                        var vStop = await Connections[cnt].Stop();
                        if (string.IsNullOrEmpty(vStop))
                        {
                            Connections.Remove(Connections[cnt]);
                        }
                        else
                        {
                            errors.Add(new OfflineDeviceError()
                            {
                                DeviceId = Connections[cnt].DeviceId,
                                Error = vStop,
                                Ip = Connections[cnt].Url,
                                TimeStamp = Connections[cnt].TimeStamp
                            });
                        }
                    }
                }

                // The double cast avoids integer division: worked 10 and notWorked 6 gives 0.6 >
                // 0.5 and files an incident, while notWorked 5 gives 0.5 and does not. With worked
                // 0, any notWorked above 0 files one without dividing.
                if (notWorked > 0 && (worked == 0 || (double)notWorked / worked > 0.5))
                {
                    await GlobalData.Connection.SendDeviceIncident(new WebAPI.CreateDeviceTicketDto()
                    {
                        Name = $"Gateway server ex",
                        Description = $"gateway can't send offline events and messageges",
                        WarningType = "Gateway Device",
                        Priority = 5,
                        Impact = 5
                    }, Data.TicketCustomNotificationType.None);
                };
                if(errors.Count > 0)
                {
                    // The collected errors go into the incident description as a JSON array.
                    await GlobalData.Connection.SendDeviceIncident(new WebAPI.CreateDeviceTicketDto()
                    {
                        Name = $"Offline Device errors",
                        Description = JsonConvert.SerializeObject(errors),
                        WarningType = "Offline Device",
                        Priority = 5,
                        Impact = 5
                    }, Data.TicketCustomNotificationType.None);
                }

                //for 15 min
                await Task.Delay(15 * 60 * 1000);
            }
        }



        /// <summary>
        /// Chooses the socket command by OS, starts a keep-alive loop, and polls every 10 ms until
        /// the first KeepAlive result exists. It then binds, listens and starts accepting; each
        /// step logs and returns false on an exception.
        /// </summary>
        public async Task<bool> StartReceive(int port, string url)
        {
            bool? keepAliveStarted = null;
            switch (GlobalData.CurrentOS)
            {
                case OSType.Windows:
                    _socketCommand = new DeviceInfo.HardwareLibrary.Windows.SocketWindows(_interimSocket);
                    break;
                case OSType.Linux:
                    break;
                default:
                    break;
            }
            // StartNew with an async lambda returns a Task<Task> whose outer task completes at the
            // first await, so the result is not awaited; the loop reports back only through the
            // captured keepAliveStarted.
            var vTaskKeepLive = Task.Factory.StartNew(async () =>
            {
                while (!_tokenSource.Token.IsCancellationRequested)
                {
                    keepAliveStarted = _socketCommand.KeepAlive();
                    //for 15min
                    await Task.Delay(15 * 60 * 1000);
                }
            });
            // keepAliveStarted stays null until the first KeepAlive call returns, and this loop
            // waits for that.
            while (keepAliveStarted == null)
            {
                await Task.Delay(10);
            }
            // Only the first KeepAlive result is checked; a false result aborts before the socket
            // is bound, and later results are written but never read here.
            if (!keepAliveStarted.Value)
            {
                return false;
            }

            IPEndPoint endpoint = null;

            try
            {
                // Parses the same url StartConnect already parsed, this time to build the bind
                // endpoint.
                endpoint = new IPEndPoint(IPAddress.Parse(url), port);
            }
            catch (Exception ex4)
            {
                GlobalData.logger.LogDebug("Socket server  create endpoint ex:" + ex4.Message);
                return false;
            }

            try
            {
                _interimSocket.Bind(endpoint);
            }
            catch (Exception ex2)
            {
                GlobalData.logger.LogDebug("Socket server  bind endpoint ex:" + ex2.Message);
                return false;
            }
            try
            {
                // Up to 100 pending connections can queue before they are accepted.
                _interimSocket.Listen(100);
            }
            catch (Exception ex3)
            {
                GlobalData.logger.LogDebug("Socket server  begin listen ex:" + ex3.Message);
                return false;
            }

            if (!Accept())
                return false;
            return true;


        }

        /// <summary>
        /// Starts one asynchronous accept with OnAccept as callback; it returns false only when
        /// BeginAccept throws synchronously.
        /// </summary>
        public bool Accept()
        {
            try
            {
                _interimSocket.BeginAccept(OnAccept, null);
                return true;
            }
            catch (Exception ex5)
            {
                GlobalData.logger.LogDebug("Socket server  accept client ex:" + ex5.Message);
                return false;
            }
        }

        /// <summary>
        /// Ends the pending accept and immediately posts the next one, so new clients are accepted
        /// while this one is set up. Any exception, such as EndAccept on a listener disposed by
        /// Stop, returns silently and ends the accept chain.
        /// </summary>
        private void OnAccept(IAsyncResult result)
        {
            Socket client = null;
            try
            {
                client = _interimSocket.EndAccept(result);

                _interimSocket.BeginAccept(OnAccept, null);
            }
            catch
            {
                return;
            }

            // Setup runs off the callback thread; handlers are attached before StartReceive so
            // events raised during startup reach this server, and the connection joins Connections
            // only after StartReceive returns.
            var vTaskConnection = Task.Factory.StartNew(async () =>
            {
                if (client != null && client.RemoteEndPoint != null)
                {
                    var conClass = new ConnectionsClass();
                    if (conClass != null)
                    {
                        ConnectionInit(conClass, true);
                        // WaitingToConnect takes StartReceive's result; the flag argument is true
                        // only when a certificate is held.
                        conClass.WaitingToConnect = await conClass.StartReceive(client, _cerificate != null);
                        Connections.Add(conClass);
                    }
                    else
                    {
                        client.Close();
                    }
                }
            });
        }

        /// <summary>
        /// Hold, offline, online and work only forward to each connection and return true.
        /// Change-gateway and restart also dispose and close the listener and remove the firewall
        /// rule, returning that outcome; OnStop delegates to Stop, ignores its result and returns
        /// true.
        /// </summary>
        public async Task<bool> ChangeState(StopGatewayEnum stopGateway, string ipAddress)
        {
            bool returnValue;
            switch (stopGateway)
            {
                case StopGatewayEnum.OnChangeGateway:
                    foreach (var conn in Connections)
                    {
                        conn.ChangeGateway(ipAddress);
                    }
                    try
                    {
                        // Dispose runs before Close; if Dispose throws, the method returns false
                        // and the firewall rule stays in place.
                        _interimSocket.Dispose();
                    }
                    catch (Exception ex1)
                    {
                        GlobalData.logger.LogError("Stop server dispose ex", ex1.Message);
                        return false;
                    }
                    try
                    {
                        _interimSocket.Close();
                        _firewall?.RemovePortRule();
                        returnValue = true;
                    }
                    catch (Exception ex1)
                    {
                        GlobalData.logger.LogError("Stop server close ex", ex1.Message);
                        returnValue = false;
                    }
                    return returnValue;
                case StopGatewayEnum.OnHold:
                    foreach (var conn in Connections)
                    {
                        conn.Hold();
                    }
                    break;
                case StopGatewayEnum.OnOffline:
                    foreach (var conn in Connections)
                    {
                        conn.Offline(ipAddress);
                    }
                    break;
                case StopGatewayEnum.OnOnline:
                    foreach (var conn in Connections)
                    {
                        conn.Online();
                    }
                    break;
                case StopGatewayEnum.OnRestart:
                    // Cancelling first stops the heartbeat and keep-alive loops once their current
                    // delay ends.
                    _tokenSource.Cancel();
                    foreach (var conn in Connections)
                    {
                        conn.OnRestart(ipAddress);
                    }
                    try
                    {
                        _interimSocket.Dispose();
                    }
                    catch (Exception ex1)
                    {
                        GlobalData.logger.LogError("Stop server dispose ex", ex1.Message);
                        return false;
                    }
                    try
                    {
                        _interimSocket.Close();
                        _firewall?.RemovePortRule();
                        returnValue = true;
                    }
                    catch (Exception ex1)
                    {
                        GlobalData.logger.LogError("Stop server close ex", ex1.Message);
                        returnValue = false;
                    }
                    return returnValue;
                case StopGatewayEnum.OnStop:
                    await Stop();
                    break;
                case StopGatewayEnum.OnWork:
                    foreach (var conn in Connections)
                    {
                        conn.OnWork(ipAddress);
                    }
                    break;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Detaches handlers and stops each connection, logging a non-empty error string and
        /// detaching again on success. It then disposes and closes the listener and removes the
        /// firewall rule; connections are not removed from Connections.
        /// </summary>
        internal async Task<bool> Stop()
        {
            foreach (var connections in Connections)
            {
                // bool.Parse("false") yields false, so handlers are detached before Stop and
                // StateChanged events raised while stopping no longer reach
                // ConnectionsStateChanged.
                ConnectionInit(connections, bool.Parse("false"));
                var vStop = await connections.Stop();
                if (!string.IsNullOrEmpty(vStop))
                {
                    GlobalData.logger.LogError("stop server socket " + connections.DeviceId.ToString() + " ex:", vStop);
                }
                else
                {
                    ConnectionDispose(connections);
                }
            }
            try
            {
                _interimSocket.Dispose();
            }
            catch (Exception ex1)
            {
                GlobalData.logger.LogError("Stop server dispose ex", ex1.Message);
                return false;
            }
            try
            {
                _interimSocket.Close();
                _firewall?.RemovePortRule();
                return true;//if close thread server NO wait for end data server
            }
            catch (Exception ex2)
            {
                GlobalData.logger.LogError("Stop server close ex", ex2.Message);
                return false;
            }
        }

        /// <summary>
        /// true subscribes both handlers and false unsubscribes them; by C# event rules,
        /// subscribing twice would run each handler twice.
        /// </summary>
        private void ConnectionInit(ConnectionsClass connections, bool state)
        {
            if (state)
            {
                connections.End += ConnectionsEnd;
                connections.StateChanged += ConnectionsStateChanged;
            }
            else
            {
                connections.End -= ConnectionsEnd;
                connections.StateChanged -= ConnectionsStateChanged;
            }
        }

        /// <summary>
        /// Maps e.Error "waked" to power state 0, "sleep" to 1 and anything else to 4. It finds the
        /// first connection for e.DeviceId; when Side is false it sets an unset WaitingToConnect to
        /// false, then stops the connection and reports the power state with a Unix-seconds
        /// timestamp.
        /// </summary>
        private async void ConnectionsStateChanged(object sender, Data.RemoteObjects.Signalling.EndEventArgs e)
        {
            int powerState = 4;
            switch (e.Error)
            {
                case "waked":
                    powerState = 0;
                    break;
                case "sleep":
                    powerState = 1;
                    break;
                default:
                    break;
            }
            var connections = Connections.FirstOrDefault(y => y.DeviceId == e.DeviceId);
            if (connections != null)
            {
                if (!e.Side)
                {
                    if (!connections.WaitingToConnect.HasValue)
                    {
                        connections.WaitingToConnect = false;
                    }
                }
                await connections.Stop();
                GlobalData.hardwareRestClient.SetPowerState(new DeviceDtoWithPowerState() { DeviceDto = e.DeviceId, State = powerState, TimeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() }, false);

            }
        }

        /// <summary>
        /// Subscribed and unsubscribed alongside StateChanged, but its body is empty, so End events
        /// cause no action here.
        /// </summary>
        private void ConnectionsEnd(object sender, Data.RemoteObjects.Signalling.EndEventArgs e)
        {
            
        }

        /// <summary>
        /// Same effect as ConnectionInit with false.
        /// </summary>
        private void ConnectionDispose(ConnectionsClass connections)
        {
            connections.End -= ConnectionsEnd;
            connections.StateChanged -= ConnectionsStateChanged;
        }

        /// <summary>
        /// Only Windows gets a firewall object; every other OS returns false without touching any
        /// rule, and Windows returns InsertPortRule's result.
        /// </summary>
        private bool SetFirewall(int port)
        {
            switch (GlobalData.CurrentOS)
            {
                case OSType.Windows:
                    _firewall = new FirewallWindows(false);
                    break;
                default:
                    return false;
            }
            return _firewall.InsertPortRule(port);
        }

        /// <summary>
        /// Builds one model per socket per connection, mapping Standart to Service, App to App and
        /// any other type to MonilApp. It requests tasks for them and gives each connection the
        /// tasks whose EventReferenceId equals its DeviceId, passing them only to Standart and App
        /// sockets.
        /// </summary>
        private async void GetTasks()
        {

            List<DeviceCommunicationModel> DeviceCommunicationModels = new List<DeviceCommunicationModel>();
            foreach (var connection in Connections)
            {
                foreach (var vTasks in connection.Sockets)
                {
                    DeviceCommunicationModels.Add(new DeviceCommunicationModel()
                    {
                        DeviceId = connection.DeviceId,
                        Com = vTasks.Type switch
                        {
                            CommandsType.Standart => DeviceOfflineComplitionEnum.Service,
                            CommandsType.App => DeviceOfflineComplitionEnum.App,
                            _ => DeviceOfflineComplitionEnum.MonilApp
                        }
                    });
                }
            }
            var vTasksRObjects = await GlobalData.welretixRestClient.GetTasks(DeviceCommunicationModels);
            if (vTasksRObjects != null)
            {
                foreach (var connection in Connections)
                {
                    var vBotTasks = vTasksRObjects.Where(y => y.EventReferenceId == connection.DeviceId).ToList();
                    if (vBotTasks.Count > 0)
                    {
                        foreach (var vTasks in connection.Sockets)
                        {
                            switch (vTasks.Type)
                            {
                                case CommandsType.Standart:
                                    ((StandartSocketCommand)vTasks).GetTasks(vBotTasks);
                                    break;
                                case CommandsType.App:
                                    ((ClientSocketCommand)vTasks).GetTasks(vBotTasks);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Requests deployments for every connected device id and passes each connection's matching
        /// entries to its first socket, which must be a StandartSocketCommand for the cast to
        /// succeed.
        /// </summary>
        private async void GetDeployment()
        {
            var vBotTasks = await GlobalData.hardwareRestClient.GetDeploymentForGatewayOffline(Connections.Select(y => y.DeviceId).ToList());
            if (vBotTasks != null && vBotTasks.Count > 0)
            {
                foreach (var connection in Connections)
                {
                    // A connection with no matching deployments is skipped, so its sockets are not
                    // touched.
                    var vDeployments = vBotTasks.Where(y => y.DeviceID == connection.DeviceId).ToList();
                    if (vDeployments.Count != 0)
                    {
                        var vTasks = (StandartSocketCommand)connection.Sockets[0];
                        vTasks.GetDevelopments(vDeployments);
                    }
                }

            }
        }

        /// <summary>
        /// Gathers pending reports from each connection's first socket, sends them in one batch,
        /// and only when the insert succeeds replaces each non-empty list with a new empty one; on
        /// failure the reports stay for the next call.
        /// </summary>
        private async void SendReports()
        {
            List<ReportDto> reports = new List<ReportDto>();
            foreach (var connection in Connections)
            {

                if (((StandartSocketCommand)connection.Sockets[0]).Reports != null && ((StandartSocketCommand)connection.Sockets[0]).Reports.Count > 0)
                {
                    reports.AddRange(((StandartSocketCommand)connection.Sockets[0]).Reports);
                }
            }

            if (reports.Count > 0)
            {
                var vSuccess = await GlobalData.hardwareRestClient.InsertNewReports(reports);
                if (vSuccess)
                {

                    foreach (var connection in Connections)
                    {
                        if (((StandartSocketCommand)connection.Sockets[0]).Reports != null && ((StandartSocketCommand)connection.Sockets[0]).Reports.Count > 0)
                        {
                            ((StandartSocketCommand)connection.Sockets[0]).Reports = new List<ReportDto>();
                        }
                    }
                }
            }
        }

        private void SendAdapterReportDto()
        {

        }
    }
}
