/*
 * Tracks one remote device's socket command connections and the data exchanged with it.
 * StartReceive wraps an accepted Socket in a StandartSocketCommand and hands it to AddSocket.
 * AddSocket authenticates it, swaps in a type-specific command, subscribes to its error and stop
 * events, and appends it to Sockets once it starts. Stop events go to OnStoped, which tears down
 * paired emitter/receiver sockets and raises End. Errors go to OnDataError, which turns sleep,
 * wake and gateway-change signals from the Standart socket into IsPaused changes, StateChanged or
 * End. SendTask pushes a task through the first socket and polls the shared GettetTasks and
 * ReceivedTasks lists for the answer, and REST calls that return no result are queued in lists for
 * a later resend.
 */
using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects.Signalling;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;
using welreTix.netcore.Data.RemoteObjects.Signalling.DeviceEvent;
using welreTix.netcore.Enum;
using welreTix.netcore;
using welreTix.netcore.WebAPI;
using welreTix.netcore.Instance.SocketInstance.SocketClient.Commands;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using ErrorEventArgs = welreTix.netcore.Data.RemoteObjects.Signalling.ErrorEventArgs;

namespace welreTix.netcore.Instance.SocketInstance.SocketClient
{
    public class ConnectionsClass
    {
        private NewDeviceDto _newDevice;
        /// <summary>
        /// Set by the Initializated handler attached in StartReceive, from that event's sender
        /// unboxed as bool.
        /// </summary>
        private bool? _isInit;
        public bool? WaitingToConnect { get; set; }
        /// <summary>
        /// Cleared together with ConnectionChecked in OnStoped whenever a Standart, App or Updater
        /// socket stops.
        /// </summary>
        public bool IsLocal;
        public string IpAddress { get; set; }
        public Guid DeviceId { get; set; }
        /// <summary>
        /// Set to true on a "sleep" signal and back to false on "waked" in OnDataError, each time
        /// paired with a StateChanged event.
        /// </summary>
        public bool IsPaused { get; set; }
        public bool ConnectionChecked;
        public DateTime TimeStamp { get; set; }
        /// <summary>
        /// Raised only by OnDataError for the sleep and wake signals, always with a null sender and
        /// IsPaused filled in.
        /// </summary>
        public event EventHandler<EndEventArgs> StateChanged;
        private CancellationToken _token;
        private string _host;
        /// <summary>
        /// Holds credential removals whose RemoveCred call returned null, recorded with this
        /// instance's DeviceId and the type id or its fixed default Guid.
        /// </summary>
        public List<NotSendedChangedCredentials> ChangedCredentials { get; set; } = new List<NotSendedChangedCredentials>();
        public List<ReportDto> Reports { get; set; } = new List<ReportDto>();
        public int NotWorking { get; set; } = 0;
        public string Url { get; set; }
        /// <summary>
        /// Tasks sent and still awaiting an answer. SendTask waits until no entry with the task's
        /// RefTaskId remains, so whatever processes the reply must remove the entry here.
        /// </summary>
        public List<TaskEventDto> GettetTasks { get; set; } = new List<TaskEventDto>();
        /// <summary>
        /// Answers matched to sent tasks by RefTaskId; SendTask reads the first match but does not
        /// remove it.
        /// </summary>
        public List<TaskEventCreationModel> ReceivedTasks { get; set; } = new List<TaskEventCreationModel>();
        public List<AdapterDto> Adapters { get; set; } = new List<AdapterDto>();
        public List<WarnLimitsDto> NewWarnlimits { get; set; } = new List<WarnLimitsDto>();
        /// <summary>
        /// Insertion order matters: SendTask always sends through index 0, and lookups by Type
        /// elsewhere take the first match, so one socket per type is assumed.
        /// </summary>
        public List<ISocketCommand> Sockets { get; set; } = new List<ISocketCommand>();
        /// <summary>
        /// Filled by BlockIdiom when the REST call returns null.
        /// </summary>
        public List<NotSendedChangedIdioms> NotSendedIdioms { get; set; } = new List<NotSendedChangedIdioms>();
        public List<NewPowerReport> NewPowerstateReport { get; set; } = new List<NewPowerReport>();

        /// <summary>
        /// Raised with a null sender when a tracked socket stops in OnStoped, and on a
        /// "GatewayChanged" signal with Error set to "changed".
        /// </summary>
        public event EventHandler<EndEventArgs> End;
        /// <summary>
        /// Every WorkStateChanged event from a command created in StartReceive flips this value, so
        /// it reflects how many such events have fired (odd or even) rather than a state carried by
        /// the event.
        /// </summary>
        public bool AtWait { get; private set; } = false;
        public int Worked { get; set; }

        public ConnectionsClass()
        {
            TimeStamp = DateTime.Now;
        }

        /// <summary>
        /// Returns "ok" when the answer's sub type is one of
        /// GlobalData.RemoteAcceptStartResponseTypes, the sub type's name for any other answer,
        /// "rejected" when the send fails or no answer entry exists, and "can't response" on
        /// timeout. With one-second polls the call can take about two minutes. For example, an
        /// answer removed after 3 polls leaves taskCount at 3, and the result is taken from
        /// ReceivedTasks.
        /// </summary>
        internal async Task<string> SendTask(TaskEventDto task, int type)
        {
            // Added before sending because the wait loop below treats this entry's disappearance
            // as the sign that an answer arrived.
            GettetTasks.Add(task);
            // Message code 4 carries the task as UTF-8 JSON. A false send result skips the wait
            // entirely.
            if (await Sockets[0].SendObject(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(task)), 4))
            {
                var taskCount = 0;
                // Polls once per second for at most 120 rounds. The loop ends either when every
                // entry with this RefTaskId is gone or when the counter reaches 120.
                while (GettetTasks.Any(y => y.RefTaskId == task.RefTaskId) && taskCount < 120)
                {
                    await Task.Delay(1000);
                    taskCount++;
                }
                // A counter below 120 means the entry disappeared in time; reaching 120 is treated
                // as no response even if removal happened during the last delay.
                if (taskCount < 120)
                {
                    TaskEventCreationModel f;
                    // Looks up the first answer carrying the same RefTaskId; the sub type value is
                    // cast to DeviceTaskEventSubType for both checks.
                    if ((f = ReceivedTasks.FirstOrDefault(y => y.RefTaskId == task.RefTaskId)) != null)
                    {
                        if (GlobalData.RemoteAcceptStartResponseTypes.Contains((DeviceTaskEventSubType)f.TaskEventSubType))
                        {
                            return "ok";
                        }
                        else
                        {
                            return ((DeviceTaskEventSubType)f.TaskEventSubType).ToString();
                        }
                    }
                    else
                    {//sended task NOT RECEIVED
                        return "rejected";
                    }
                }
                else
                {
                    // On timeout the pending entry is dropped here, so a late reply finds nothing
                    // to remove.
                    GettetTasks.Remove(task);
                    return "can't response";
                }
            }
            else
            {
                GettetTasks.Remove(task);
                return "rejected";
            }

        }


        public bool? Pinged { get; private set; } = null;
        public List<CurrentProccessState> ProccessesStates { get; private set; }
        /// <summary>
        /// Returns null when Authenticate fails, false when the command fails to Start (it is then
        /// not added), and true once it is started and appended to Sockets.
        /// </summary>
        public async Task<bool?> AddSocket(StandartSocketCommand socket, bool withMessage = false)
        {
            if (await socket.Authenticate())
            {
                StandartSocketCommand ssocket;
                // App, Updater and MessageReceiver sockets are rebuilt as their specialised
                // command from the authenticated socket; every other type is used as is.
                switch (socket.Type)
                {
                    case CommandsType.App:
                        ssocket = new ClientSocketCommand(socket);
                        break;
                    case CommandsType.Updater:
                        ssocket = new UpdaterSocket(socket);
                        break;
                    case CommandsType.MessageReceiver:
                        ssocket = new MessageReceiver(socket);
                        break;
                    default:
                        ssocket = socket;
                        break;
                }
                // The handlers pass the original socket's Type, so OnDataError and OnStoped key
                // their lookups on that value even when a wrapper was created.
                ssocket.OnError += (object e, ErrorEventArgs events) =>
                {
                    OnDataError(socket.Type, events);
                };
                ssocket.Stoped += (object e, ErrorEventArgs events) =>
                {
                    OnStoped(socket.Type, events);
                };
                if (await ssocket.Start())
                {
                    Sockets.Add(ssocket);
                    return true;
                }
                else return false;
            }
            return null;
        }
        /// <summary>
        /// Runs as an async void event handler, so the raiser cannot await it. When no socket of
        /// the given type is in Sockets, nothing is removed and End is not raised.
        /// </summary>
        private async void OnStoped(CommandsType type, ErrorEventArgs events)
        {
            var stoped = Sockets.FirstOrDefault(y => y.Type == type);
            if (stoped != null)
            {
                ISocketCommand socket = null;
                // Message and Remote emitter/receiver sockets work in pairs: when one stops, the
                // other is stopped here too, and End reports the type that stopped first.
                switch (type)
                {
                    case CommandsType.MessageReceiver:
                        {
                            socket = Sockets.FirstOrDefault(y => y.Type == CommandsType.MessangerEmiter);
                            if (socket != null)
                            {
                                // The partner is removed when its Stop result HasValue. The
                                // stopped socket is removed only when a partner was found, so
                                // without a partner it stays in Sockets.
                                bool? s = await socket.Stop();
                                if (s.HasValue)
                                {
                                    Sockets.Remove(socket);
                                }
                                Sockets.Remove(stoped);
                            }
                            End?.Invoke(null, new EndEventArgs { DeviceId = DeviceId, Error = events.Error, Side = events.Side, Type = type });
                            break;
                        }
                    case CommandsType.MessangerEmiter:
                        {
                            socket = Sockets.FirstOrDefault(y => y.Type == CommandsType.MessageReceiver);
                            if (socket != null)
                            {
                                bool? s = await socket.Stop();
                                if (s.HasValue)
                                {
                                    Sockets.Remove(socket);
                                }
                                Sockets.Remove(stoped);
                            }
                            End?.Invoke(null, new EndEventArgs { DeviceId = DeviceId, Error = events.Error, Side = events.Side, Type = type });
                            break;
                        }
                    case CommandsType.RemoteEmiter:
                        {
                            socket = Sockets.FirstOrDefault(y => y.Type == CommandsType.RemoteReceiver);
                            if (socket != null)
                            {
                                bool? s = await socket.Stop();
                                if (s.HasValue)
                                {
                                    Sockets.Remove(socket);
                                }
                                Sockets.Remove(stoped);
                            }
                            End?.Invoke(null, new EndEventArgs { DeviceId = DeviceId, Error = events.Error, Side = events.Side, Type = type });
                        }
                        break;
                    case CommandsType.RemoteReceiver:
                        {
                            socket = Sockets.FirstOrDefault(y => y.Type == CommandsType.RemoteEmiter);
                            if (socket != null)
                            {
                                bool? s = await socket.Stop();
                                if (s.HasValue)
                                {
                                    Sockets.Remove(socket);
                                }
                                Sockets.Remove(stoped);
                            }
                            End?.Invoke(null, new EndEventArgs { DeviceId = DeviceId, Error = events.Error, Side = events.Side, Type = type });
                        }
                        break;
                    // Ticket receivers have no partner and are removed directly.
                    case CommandsType.TicketReceiver:
                        {
                            Sockets.Remove(stoped);
                            End?.Invoke(null, new EndEventArgs { DeviceId = DeviceId, Error = events.Error, Side = events.Side, Type = type });
                        }
                        break;
                    // These control sockets stay in Sockets; only the local-connection flags are
                    // cleared before End is raised.
                    case CommandsType.Standart:
                    case CommandsType.App:
                    case CommandsType.Updater:
                        {
                            IsLocal = false;
                            ConnectionChecked = false;
                            End?.Invoke(null, new EndEventArgs { DeviceId = DeviceId, Error = events.Error, Side = events.Side, Type = type });
                        }
                        break;
                    default:
                        Sockets.Remove(stoped);
                        End?.Invoke(null, new EndEventArgs { DeviceId = DeviceId, Error = events.Error, Side = events.Side, Type = type });
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the tri-state result of AddSocket, so null means authentication failed and false
        /// means the command did not start.
        /// </summary>
        internal async Task<bool?> StartReceive(Socket socket, bool isSSL)
        {
            // Whether the device already had sockets only decides the withMessage flag passed to
            // AddSocket.
            var addNew = Sockets.Count == 0;
            // The peer's IP address is read from the socket's remote endpoint and handed to the
            // command with the Url and SSL flag.
            var cmd = new StandartSocketCommand(socket, isSSL, Url, ((IPEndPoint)socket.RemoteEndPoint).Address.ToString());
            cmd.WorkStateChanged += (object e, EventArgs a) =>
            {
                AtWait = !AtWait;
            };
            cmd.Initializated += (object e, EventArgs a) =>
            {
                // The boolean value travels as the event sender, so the command must raise
                // Initializated with a boxed bool as sender.
                this._isInit = (bool)e;
            };
            if (addNew)
            {
                return await AddSocket(cmd);
            }
            else
            {
                return await AddSocket(cmd, true);
            }
        }

        /// <summary>
        /// Broadcasts code 100 with a one-byte zero payload to every socket. The send tasks are not
        /// awaited, so the method returns before they complete and their results are not checked.
        /// </summary>
        internal void Online()
        {
            foreach (var socket in Sockets)
            {
                socket.SendObject(new byte[1], 100);
            }
        }

        /// <summary>
        /// Broadcasts code 101 to every socket without awaiting the sends.
        /// </summary>
        internal void Offline(string ipAddress)
        {
            byte[] data;
            // The payload is the UTF-8 address, or a single zero byte when the address is null or
            // empty, so a message always carries at least one byte.
            if (!string.IsNullOrEmpty(ipAddress))
            {
                data = Encoding.UTF8.GetBytes(ipAddress);
            }
            else data = new byte[1];
            foreach (var socket in Sockets)
            {
                socket.SendObject(data , 101);
            }
        }

        /// <summary>
        /// Same payload rule as Offline, sent with code 102 and not awaited.
        /// </summary>
        internal void OnRestart(string ipAddress)
        {
            byte[] data;
            if (!string.IsNullOrEmpty(ipAddress))
                data = Encoding.UTF8.GetBytes(ipAddress);
            else data = new byte[1];
            foreach (var socket in Sockets)
            {
                socket.SendObject(data , 102);
            }
        }
        /// <summary>
        /// Broadcasts code 103 with the UTF-8 bytes of the address; unlike Offline there is no
        /// one-byte fallback for an empty address.
        /// </summary>
        internal void ChangeGateway(string ipAddress)
        {
            foreach (var socket in Sockets)
            {
                socket.SendObject(Encoding.UTF8.GetBytes(ipAddress), 103);
            }
        }

        /// <summary>
        /// Broadcasts code 104 with a single byte of value 1, without awaiting the sends.
        /// </summary>
        internal void Hold()
        {
            foreach (var socket in Sockets)
            {
                socket.SendObject(new byte[] { 1 }, 104);
            }
        }
        /// <summary>
        /// Broadcasts code 105 with a one-byte zero payload to every socket, without awaiting the
        /// sends.
        /// </summary>
        internal void OnWork(string ipAddress)
        {
            foreach (var socket in Sockets)
            {
                socket.SendObject(new byte[1], 105);
            }
        }

        /// <summary>
        /// Gathers received data into a MemoryStream in 4096-byte blocks and decodes it as UTF-8.
        /// Returns null when cancellation is requested after the loop or when nothing was gathered.
        /// </summary>
        private string ReceiveMessage(Socket socket, CancellationToken token)
        {
            byte[] bytes = new byte[4096];
            byte[] response = null;
            using (System.IO.MemoryStream s = new System.IO.MemoryStream())
            {
                while (token.IsCancellationRequested || socket.Receive(bytes) == 0)
                {
                    s.Write(bytes, 0, bytes.Length);
                }
                if (!token.IsCancellationRequested)
                {
                    response = s.ToArray();
                }
                else return null;
            }

            if (response != null && response.Length > 0)
            {
                return Encoding.UTF8.GetString(response);
            }

            return null;
        }
        /// <summary>
        /// Returns true when no socket of that type exists or all required stops succeed, null when
        /// the socket's own Stop is not true (it then stays listed), and false when a paired
        /// partner fails to stop. For example, removing a RemoteEmiter whose RemoteReceiver fails
        /// to stop returns false, leaving the receiver in Sockets and the emitter already removed.
        /// </summary>
        public async Task<bool?> RemoveSocket(CommandsType type)
        {
            var sodel = Sockets.FirstOrDefault(y => y.Type == type);
            if (sodel != null)
            {
                if (await sodel.Stop() is true)
                {
                    Sockets.Remove(sodel);
                    // The paired types mirror OnStoped: a missing partner counts as success, and a
                    // partner is removed only after its Stop returns true.
                    switch (type)
                    {
                        case CommandsType.MessageReceiver:
                            {
                                var socket = Sockets.FirstOrDefault(y => y.Type == CommandsType.MessangerEmiter);
                                if (socket != null)
                                {
                                    if (await socket.Stop() is true)
                                    {
                                        Sockets.Remove(socket);
                                        return true;
                                    }
                                    else return false;
                                }
                                else
                                    return true;
                            }
                        case CommandsType.MessangerEmiter:
                            {
                                var socket = Sockets.FirstOrDefault(y => y.Type == CommandsType.MessageReceiver);
                                if (socket != null)
                                {
                                    if (await socket.Stop() is true)
                                    {
                                        Sockets.Remove(socket);
                                        return true;
                                    }
                                    else return false;
                                }
                                else
                                    return true;
                            }
                        case CommandsType.RemoteEmiter:
                            {
                                var socket = Sockets.FirstOrDefault(y => y.Type == CommandsType.RemoteReceiver);
                                if (socket != null)
                                {
                                    if (await socket.Stop() is true)
                                    {
                                        Sockets.Remove(socket);
                                    }
                                    else return false;
                                }
                                return true;
                            }
                        case CommandsType.RemoteReceiver:
                            {
                                var socket = Sockets.FirstOrDefault(y => y.Type == CommandsType.RemoteEmiter);
                                if (socket != null)
                                {
                                    if (await socket.Stop() is true)
                                    {
                                        Sockets.Remove(socket);
                                    }
                                    else return false;
                                }
                                return true;
                            }
                        // Types without a partner need nothing further once the socket itself is
                        // removed.
                        default:
                            return true;
                    }
                }
                return null;
            }
            return true;
        }
        /// <summary>
        /// Stops each socket in turn, ignoring the results. Nothing is removed from Sockets, and
        /// the returned string is always empty.
        /// </summary>
        internal async Task<string> Stop()
        {
            foreach (var socket in Sockets)
            {
                await socket.Stop();
            }
            return "";
        }
        /// <summary>
        /// Stops sockets one after another and returns false at the first failure, so later sockets
        /// are never stopped. Sockets are not removed from the list, and an empty list returns
        /// true.
        /// </summary>
        public async Task<bool> Remove()
        {
            if(Sockets.Count > 0)
            {
                foreach (var socket in Sockets)
                {
                    if (!await socket.Stop())
                        return false;
                    
                }
                return true;
            }
            else return true;
        }
        /// <summary>
        /// Every error is logged with the device id, socket type and side. Only some signals lead
        /// to a state change.
        /// </summary>
        private void OnDataError(CommandsType type, ErrorEventArgs events)
        {
            GlobalData.logger.LogError("Connection basedevice OndataReceived:", DeviceId.ToString() + " " + type.ToString() + " from " + events.Side.ToString() + " error" + (string.IsNullOrEmpty(events.Error) ? "" : events.Error));
            // State signals count only when they come from a Standart socket, have a false Side
            // and a non-empty Error. Other Error strings are only logged.
            if (type == CommandsType.Standart && !events.Side && !string.IsNullOrEmpty(events.Error))
            {
                switch (events.Error)
                {
                    case "sleep":
                        {
                            IsPaused = true;
                            StateChanged?.Invoke(null, new EndEventArgs { DeviceId = DeviceId, Error = events.Error, IsPaused = true, Side = events.Side, Type = CommandsType.Standart });
                            break;
                        }
                    case "waked":
                        {
                            IsPaused = false;
                            StateChanged?.Invoke(null, new EndEventArgs { DeviceId = DeviceId, Error = events.Error, IsPaused = false, Side = events.Side, Type = CommandsType.Standart });
                            break;
                        }
                    case "GatewayChanged":
                        {
                            // The gateway change ends the connection through End rather than
                            // StateChanged, with Error rewritten to "changed".
                            End?.Invoke(null, new EndEventArgs { DeviceId = DeviceId, Error = "changed", Type = CommandsType.Standart });
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Requires state.Id to have a value, and treats a null ActivityChanged as false. As async
        /// void it is fire-and-forget, so callers cannot await it or see its exceptions.
        /// </summary>
        private async void BlockIdiom(StateChangedDevice state)
        {
            var idiomChange = await GlobalData.remoteRestClient.BlockIdiom(state.Id.Value, DeviceId, state.ActivityChanged == null ? false : state.ActivityChanged.Value);
            if (idiomChange == null)
            {
                // A null REST result queues the change with this gateway's GlobalData.DeviceId and
                // the device's own DeviceId, so it can be sent again later.
                NotSendedIdioms.Add(new NotSendedChangedIdioms
                {
                    IdiomId = state.Id.Value,
                    ChangeState = state.ActivityChanged == null ? false : state.ActivityChanged.Value,
                    GatewayId = GlobalData.DeviceId,
                    DeviceId = DeviceId
                });
            }
        }
        /// <summary>
        /// Runs the REST call through Task.Factory.StartNew with an async delegate, which yields a
        /// Task of a Task that nothing waits for. A null typeId becomes the same fixed default Guid
        /// in both the call and the queued record.
        /// </summary>
        private void RemoveCredentials(Guid deviceId, Guid userId, Guid? typeId)
        {
            Task.Factory.StartNew(async () =>
            {
                var r = await GlobalData.Connection.RemoveCred(userId, typeId == null ? Guid.Parse("00000000-0000-0000-0000-000000000001") : typeId.Value);
                if (r == null)
                {
                    ChangedCredentials.Add(new NotSendedChangedCredentials
                    {
                        UserId = userId,
                        DeviceId = this.DeviceId,
                        IdiomId = typeId == null ? Guid.Parse("00000000-0000-0000-0000-000000000001") : typeId.Value
                    });
                }
            });
        }
        /// <summary>
        /// Calls AddTickets synchronously. When it returns false, the tickets are appended to
        /// GlobalData.OldTickets, and the list is created first if it is null.
        /// </summary>
        private void SendIncidence(List<TicketDto> ticketDtos)
        {
            if (!GlobalData.welretixRestClient.AddTickets(ticketDtos))
            {
                if (GlobalData.OldTickets == null)
                    GlobalData.OldTickets = new List<TicketDto>();
                GlobalData.OldTickets.AddRange(ticketDtos);
            }
        }
    }
}
