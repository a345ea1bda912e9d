/*
 * Connects a local SocketManager to a SignalR hub at url + "GatewayHub" and relays traffic both
 * ways. Initialize creates the manager and subscribes to its events, so each event is forwarded to
 * the hub once the connection is up. It then builds and starts the connection, registers the hub
 * handlers, announces the device and waits for the hub's verdict in IsInitialized. Each incoming
 * hub message becomes a manager call, and many send the manager's result back through SendAsync.
 * The _disconnected flag links the Closed handler to the forwarding loops, and Initialize must run
 * before any other member because they all use _manager and _connection.
 */
using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.Data.RemoteObjects.Signalling;
using welreTix.netcore.Data.RemoteObjects.Signalling.DeviceEvent;
using welreTix.netcore.Enum;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace welreTix.netcore.Instance.SocketInstance
{
    public class GatewayInstance
    {
        SocketManager _manager;
        HubConnection _connection;
        /// <summary>
        /// Set false at the start of each Initialize and true by the Closed handler. The forwarding
        /// loops poll it so they stop waiting for a connection that will not come back.
        /// </summary>
        private bool _disconnected;
        /// <summary>
        /// Three states: null while a verdict is pending, true after DeviceLegitimied, false after
        /// DeviceNotLegitimied.
        /// </summary>
        public bool? IsInitialized { get; set; }


        /// <summary>
        /// Returns null if the connection fails to start or is not Connected afterwards, and true
        /// if sending DeviceConnected throws. Otherwise it returns whether any verdict arrived
        /// within the polling window, so a DeviceNotLegitimied reply also yields true and the
        /// verdict itself must be read from IsInitialized.
        /// </summary>
        public async Task<bool?> Initialize(string deviceHash, string url, Guid deviceId)
        {
            // A new manager is created on every call, and the handlers below are attached to this
            // instance.
            _manager = new SocketManager();
            // The event object arrives as the sender, not as the EventArgs, hence the cast.
            // Because the delegate is async and returns void, the code raising the event continues
            // before the send completes.
            _manager.DeviceDisconnected += new EventHandler(async delegate (object? e, EventArgs? a)
            {
                DisconnectedDeviceEvent? @event = e as DisconnectedDeviceEvent;
                // There is no attempt limit: the loop polls every 100 ms for as long as automatic
                // reconnect keeps the connection alive, and ends only on Connected or when Closed
                // sets _disconnected.
                while (_connection.State != HubConnectionState.Connected && !_disconnected)
                {
                    await Task.Delay(100);
                }

                if (!_disconnected)
                {
                    await _connection.SendAsync("DeviceDisconnected", @event.ConnectionId, @event.DeviceId, @event.Types);
                }
            });
            // Follows the same wait-then-send pattern as DeviceDisconnected. This handler and the
            // SocketError handler share ConnectionErrorEvent but are reported under different hub
            // methods.
            _manager.ConnectionError += new EventHandler(async delegate (object? e, EventArgs? a)
            {
                ConnectionErrorEvent? errorEvent = e as ConnectionErrorEvent;

                while (_connection.State != HubConnectionState.Connected && !_disconnected)
                {
                    await Task.Delay(100);
                }

                if (!_disconnected)
                {
                    await _connection.SendAsync("ConnectionError", errorEvent.ConnectionId, errorEvent.DeviceId, errorEvent.Type, errorEvent.Message);
                }
            });

            // Takes the same payload as ConnectionError but is sent to the hub as "DeviceError".
            _manager.SocketError += new EventHandler(async delegate (object? e, EventArgs? a)
            {
                ConnectionErrorEvent? errorEvent = e as ConnectionErrorEvent;

                while (_connection.State != HubConnectionState.Connected && !_disconnected)
                {
                    await Task.Delay(100);
                }

                if (!_disconnected)
                {
                    await _connection.SendAsync("DeviceError", errorEvent.ConnectionId, errorEvent.DeviceId, errorEvent.Type, errorEvent.Message);
                }
            });

            // Forwards an SDP produced locally to the hub as "NewSdpCandidate", along with the
            // Offer value.
            _manager.SendSpd += new EventHandler(async delegate (object? e, EventArgs? a)
            {
                SdpEventClass? sdpEvent = e as SdpEventClass;
                while (_connection.State != HubConnectionState.Connected && !_disconnected)
                {
                    await Task.Delay(100);
                }
                if (!_disconnected)
                {
                    await _connection.SendAsync("NewSdpCandidate", sdpEvent.ConnectionId, sdpEvent.UserId, sdpEvent.DeviceId,
                    sdpEvent.Sdp, sdpEvent.Offer);
                }

            });
            // Forwards a locally produced ICE candidate to the hub.
            _manager.SendIce += new EventHandler(async delegate (object? e, EventArgs? a)
            {
                IceEventClass? iceEvent = e as IceEventClass;
                while (_connection.State != HubConnectionState.Connected && !_disconnected)
                {
                    await Task.Delay(100);
                }
                if (!_disconnected)
                {
                    await _connection.SendAsync("NewIceCandidate", iceEvent.ConnectionId, iceEvent.UserId,
                    iceEvent.DeviceId, iceEvent.Candidate);
                }
            });
            // Reset before the new connection is built so that a true value left over from an
            // earlier closed connection cannot stop the new forwarding loops.
            _disconnected = false;
            // The hub path is appended directly to url, so url must end with a slash; otherwise
            // "GatewayHub" is joined onto the last path segment.
            _connection = new HubConnectionBuilder()
            .WithUrl(url + "GatewayHub")
            .WithAutomaticReconnect()
            .Build();

            // With automatic reconnect enabled, SignalR raises Closed only after reconnection
            // gives up or the connection is stopped, so the loops keep waiting through transient
            // drops.
            _connection.Closed += async (e) =>
            {
                _disconnected = true;
            };

            _connection.Reconnected += async (e) =>
            {


            };
            try
            {
                // The handshake is allowed 2000 milliseconds.
                _connection.HandshakeTimeout = TimeSpan.FromMilliseconds(2000);
                await _connection.StartAsync();
            }
            catch (Exception ee)
            {
                // Any start failure is reported as null, the same result as a connection that did
                // not reach Connected.
                return null;
            }
            if (_connection.State == HubConnectionState.Connected)
            {
                int i = 0;
                // Handlers are registered before DeviceConnected is sent, so the hub's reply
                // cannot arrive before there is a handler for it.
                AssignEvents();
                try
                {
                    await _connection.SendAsync("DeviceConnected", deviceHash, GlobalData.DeviceId);
                }
                catch (Exception)
                {
                    return true;
                }
                // Cleared so that a verdict from an earlier run is not mistaken for the reply to
                // this announcement.
                IsInitialized = null;
                // Up to 100 rounds of 100 ms, roughly 10 seconds, for DeviceLegitimied or
                // DeviceNotLegitimied to set the flag.
                while (IsInitialized == null && i < 100)
                {
                    await Task.Delay(100);
                    i++;
                }
                return IsInitialized != null;
            }
            return null;
        }


        void AssignEvents()
        {
            // The hash and device id are ignored; the handler only sets the flag that Initialize
            // is polling.
            _connection.On<string, Guid>("DeviceLegitimied", (hash, deviceId) =>
            {
                this.IsInitialized = true;
            });

            _connection.On<string, Guid>("DeviceNotLegitimied", (hash, deviceId) =>
            {
                this.IsInitialized = false;
            });

            // The manager returns a byte code that selects the reply: 0 StartP2P, 1 Started, 2
            // ApplicationP2PConnected, 3 ConnectionAborted. Any other value sends nothing. Only
            // the send is inside the try; a failure there is caught and dropped.
            _connection.On<string, string, Guid, Guid, Guid>("ApplicationConnected", async (hash, connectionId, userId, deviceId, taskId) =>
            {
                byte type = await _manager.AcceptedSocket(hash, connectionId, userId, deviceId, taskId);
                try
                {
                    switch (type)
                    {
                        case 0:
                            await _connection.SendAsync("StartP2P", connectionId, deviceId, taskId);
                            break;
                        case 1:
                            await _connection.SendAsync("Started", connectionId, deviceId, taskId);
                            break;
                        case 2:
                            await _connection.SendAsync("ApplicationP2PConnected", connectionId, deviceId, taskId);
                            break;
                        case 3:
                            await _connection.SendAsync("ConnectionAborted", connectionId, deviceId, taskId);
                            break;
                    }
                }
                catch (Exception ex)
                {

                }
            });

            // The manager returns a pair whose Key and Value are sent back with the device id as
            // "ApplicationP2PConnectedEvent".
            _connection.On<string, Guid, Guid>("ApplicationP2PConnected", async (hash, userId, deviceId) =>
            {
                var ret = await _manager.SendStarted(hash, userId, deviceId);
                try
                {
                    await _connection.SendAsync("ApplicationP2PConnectedEvent", ret.Key, deviceId, ret.Value);
                }
                catch (Exception ex)
                {

                }
            });

            // Uses the same code-to-reply mapping as ApplicationConnected, with result.Key as the
            // first argument and ArtTypeId in place of a task id. Unknown codes go out as "Error"
            // with the code as text, so a Value of 5 sends "5".
            _connection.On<CredentialsDto>("SubDeviceFounded", async (subDevice) =>
            {
                var result = await _manager.AddServer(subDevice);
                try
                {
                    switch (result.Value)
                    {
                        case 0:
                            await _connection.SendAsync("StartP2P", result.Key, subDevice.DeviceId, subDevice.ArtTypeId);
                            break;
                        case 1:
                            await _connection.SendAsync("Started", result.Key, subDevice.DeviceId, subDevice.ArtTypeId);
                            break;
                        case 2:
                            await _connection.SendAsync("ApplicationP2PConnected", result.Key, subDevice.DeviceId, subDevice.ArtTypeId);
                            break;
                        case 3:
                            await _connection.SendAsync("ConnectionAborted", result.Key, subDevice.DeviceId, subDevice.ArtTypeId);
                            break;
                        default:
                            await _connection.SendAsync("Error", result.Key, subDevice.DeviceId, result.Value.ToString());
                            break;
                    }
                }
                catch (Exception ex)
                {

                }
            });

            // Asks the manager to remove the device and task, passing false as the third argument.
            _connection.On<Guid, Guid>("SubDeviceNotFounded", async (deviceId, taskId) =>
            {
                try
                {
                    await _manager.RemoveDevice(deviceId, taskId, false);
                }
                catch (Exception ex)
                {


                }
            });
            // The hub supplies userId before deviceId, but Disconnect takes deviceId first, so the
            // argument order here is intentional. The reply returns both parts of the manager's
            // result.
            _connection.On<Guid, Guid, List<Guid>>("DisconnectionReceived", async (userId, deviceId, taskId) =>
            {
                var key = await _manager.Disconnect(deviceId, userId, taskId);
                try
                {
                    await _connection.SendAsync("Disconnected", key.Key, userId, deviceId, taskId, key.Value);
                }
                catch (Exception ex)
                {


                }
            });

            // The bool in the manager's result chooses the reply: true confirms with
            // "ConnectionAccepted", false sends "ConnectionError" with the literal message
            // "error".
            _connection.On<string, Guid, Guid, Guid>("ConnectionAccepted", async (hash, userId, deviceId, taskId) =>
            {
                var key = await _manager.SendStarted(hash, userId, deviceId, taskId);
                try
                {
                    if (key.Value)
                    {
                        await _connection.SendAsync("ConnectionAccepted", key.Key, userId, deviceId, taskId, key.Value);
                    }
                    else
                    {
                        await _connection.SendAsync("ConnectionError", key.Key, userId, deviceId, taskId, "error");
                    }
                }
                catch (Exception ex)
                {

                }
            });

            // A single-argument Disconnect overload keyed by user only, answered with
            // "DisconnectedClient".
            _connection.On<Guid>("Disconnected", async (userId) =>
            {
                var key = await _manager.Disconnect(userId);
                try
                {
                    await _connection.SendAsync("DisconnectedClient", key.Key, userId, key.Value);
                }
                catch (Exception ex)
                {
                }
            });

            // Acknowledges each delivered message to the hub as "MessageReceived", using the key
            // returned by the manager.
            _connection.On<Guid, Guid, Guid, byte[]>("MessageSended", async (userId, deviceId, taskId, message) =>
            {
                var key = await _manager.ReceivedMessage(userId, deviceId, taskId, message);
                try
                {
                    await _connection.SendAsync("MessageReceived", key.Key, userId, deviceId, taskId);
                }
                catch (Exception ex)
                {
                }
            });


            // ICE and SDP data from the hub are handed to the manager without any reply.
            _connection.On<Guid, Guid, NewIceCandidate>("NewIceCandidate", async (userId, deviceId, candidate) =>
            {
                await _manager.AddIceCandidate(userId, deviceId, candidate);
            });

            // The hub's offer string becomes the Type of the candidate object.
            _connection.On<Guid, Guid, string, string>("NewSdpCandidate", async (userId, deviceId, sdp, offer) =>
            {
                await _manager.AddNewSdpCandidate(userId, deviceId, new NewSdpOfferCandidate()
                {
                    Sdp = sdp,
                    Type = offer
                });
            });


            // Remote-desktop handlers are registered in the same pass, after the signalling
            // handlers.
            RdpEvents();

        }

        /// <summary>
        /// Passes remote-desktop control and input messages straight to the manager, mostly keyed
        /// by Room, and sends nothing back. SignalR's On adds a handler rather than replacing one,
        /// so each call to this method would make every message reach the manager once more.
        /// </summary>
        public void RdpEvents()
        {
            _connection.On<Room, Guid, int>("ChangeScreen", async (room, userId, screenId) =>
            {
                await _manager.ChangeScreen(room, userId, screenId);
            });
            _connection.On<Room, Guid, int, int>("ChangeSize", async (room, userId, height, width) =>
            {
                await _manager.ChangeSize(room, userId, height, width);
            });
            _connection.On<Room, Guid>("RoomPaused", async (room, userId) =>
            {
                await _manager.RoomPaused(room, userId);
            });
            _connection.On<Room, Guid>("RoomResumed", async (room, userId) =>
            {
                await _manager.RoomResumed(room, userId);
            });
            _connection.On<Room, double, double>("MakemouseMove", async (room, x, y) =>
            {
                await _manager.MakemouseMove(room, x, y);
            });
            _connection.On<Room>("CtrlAltDelete", async (room) =>
            {
                await _manager.CtrlAltDelete(room);
            });
            _connection.On<Room>("SendStartBase", async (room) =>
            {
                await _manager.SendStartBase(room);
            });
            _connection.On<Room, bool>("RightClickEvent", async (room, isDown) =>
            {
                await _manager.RightClickEvent(room, isDown);
            });
            _connection.On<Room, bool>("LeftClickEvent", async (room, isDown) =>
            {
                await _manager.LeftClickEvent(room, isDown);
            });
            _connection.On<Room, double, bool>("MouseScroll", async (room, value, isVertical) =>
            {
                await _manager.MouseScroll(room, value, isVertical);
            });
            _connection.On<Room, double, double, bool>("Tapped", async (room, x, y, isPressed) =>
            {
                await _manager.Tapped(room, x, y, isPressed);
            });
            _connection.On<Room, int, bool>("KeyPressed", async (room, keyCode, isUp) =>
            {
                await _manager.KeyPressed(room, keyCode, isUp);
            });
            _connection.On<Guid, Guid, byte, int, bool>("SendKeyEx", async (deviceId, taskId, code, thisCount, isUp) =>
            {
                await _manager.SendKeyEx(deviceId, taskId, code, thisCount, isUp);
            });

            _connection.On<Guid, Guid, ClipBoardEnum>("AcceptClipboard", async (deviceId, ticketId, type) =>
            {
                await _manager.AcceptClipboard(deviceId, ticketId, type);
            });

            _connection.On<Guid, Guid, byte[]>("SetClipBoardData", async (deviceId, ticketId, data) =>
            {
                await _manager.SetClipBoardData(deviceId, ticketId, data);
            });

            // Runs synchronously and updates the manager's mapping from user to hub connection id
            // after a session reconnects.
            _connection.On<Guid, string>("ReconnectedSession", (userId, connectionId) =>
            {
                _manager.SetConnectionId(userId, connectionId);
            });

        }
        /// <summary>
        /// Returns false if the manager refuses RemoveConnection or the hub is not Connected within
        /// about 10 seconds. Returns null if the manager lists no connections or anything throws.
        /// Otherwise it notifies the hub of each connection and returns the manager's Removed
        /// result.
        /// </summary>
        public async Task<bool?> Remove()
        {
            try
            {
                bool value = await _manager.RemoveConnection();
                if (value)
                {
                    int count = 0;
                    while (_connection.State != HubConnectionState.Connected && count < 100)
                    {
                        await Task.Delay(100);
                        count++;
                    }
                    // The loop exits with count equal to 100 only after using all 100 waits
                    // without connecting.
                    if (count != 100)
                    {
                        var list = _manager.GetConnections();
                        if (list != null)
                        {
                            foreach (var item in list)
                            {
                                // Each entry's Value is sent before its Key, matching the hub's
                                // DisconnectedUser parameter order.
                                await _connection.SendAsync("DisconnectedUser", item.Value, item.Key);
                            }
                            return await _manager.Removed();
                        }
                        return null;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        /// <summary>
        /// Credentials are fetched through GlobalData.remoteRestClient for the global device id and
        /// are used here only to check that they exist. When none are found, null is returned and
        /// the manager is not called.
        /// </summary>
        public async Task<int?> AddServer(Guid userId, Guid deviceId, ArtOfProgrammingType type)
        {
            CredentialsDto dto = GlobalData.remoteRestClient.GetCredentialForDevice(userId, GlobalData.DeviceId, deviceId, type);
            if (dto != null)
            {
                var flag = await _manager.AddServer(userId, deviceId, type);
                return flag;
            }
            return null;
        }

        /// <summary>
        /// Returns the manager's RemoveStart result unchanged.
        /// </summary>
        public async Task<bool?> RemoveServer(Guid deviceId, List<Guid> eventId)
        {
            return _manager.RemoveStart(deviceId, eventId);
        }
    }
}
