/*
 * Keeps a client WebSocket to a peer reached by IPv4 address and exchanges binary frames whose
 * first byte is an opcode. Init or StartWaiting connect through SetWebSocket, which reads the
 * peer's first message in ReceiveSocketAnswer and then runs the hash-token handshake in Auth; only
 * a successful handshake starts the StartReceive loop. Each request method clears its own reply
 * field, or removes its opcode from _updated, sends [opcode | payload] through Send and polls
 * every 10 ms until StartReceive fills that field from the matching reply or a minute passes. All
 * of them share _client and _token, so requests get answers only after the handshake.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.client.Helper.RemoteStreamHelper
{
    public class SocketInstance
    {
        /// <summary>
        /// Outcome of StartWaiting: null while the ip.rc watcher has not decided, true after a
        /// connection through an alternate address succeeded, false when a gateway is reported or
        /// no alternate address connected.
        /// </summary>
        private bool? _inWait;
        /// <summary>
        /// Replaced by a fresh instance in SetWebSocket and Connect on each connection attempt;
        /// every request checks its State before sending, so a socket that is not Open makes
        /// requests return false or null instead of throwing.
        /// </summary>
        private ClientWebSocket _client;
        /// <summary>
        /// Token used by ReceiveMessage and Send; after Auth succeeds it belongs to the source
        /// saved in _src, so cancelling _src stops both the receive loop and further sends.
        /// </summary>
        private CancellationToken _token;
        /// <summary>
        /// Holds the token source that owned _token when the handshake succeeded; the 0xff
        /// disconnect frame cancels it.
        /// </summary>
        private CancellationTokenSource _src;
        /// <summary>
        /// Reset to zero by StartReceive on every frame that carries a payload.
        /// </summary>
        private int _disconnectedPaket;
        /// <summary>
        /// Opcodes of acknowledged requests that return no data; StartReceive adds an entry when
        /// the acknowledgement arrives and the matching request method removes one entry before
        /// sending.
        /// </summary>
        private List<byte> _updated = new List<byte>();
        /// <summary>
        /// Reply fields, one per opcode: a request method sets its field to null, StartReceive
        /// assigns the decoded reply, and the request's polling loop ends once the field is
        /// non-null. Calls to the same method share one field, so a reply satisfies whichever call
        /// is waiting.
        /// </summary>
        private List<ServiceModels.Service> _GetServices;
        private ServiceModels.AgbDataDto _GetAgbData;
        private List<ServiceModels.ServiceDto> _GetServiceToWatch;
        private List<ServiceModels.AgentVersionInfo> _GetAllAgentVersionInfo;
        private ServiceModels.CustomizingDataDto _GetCustomizing;
        private ServiceModels.MaintenanceDto _GetMaintenance;
        private ServiceModels.PartialUploadInfoModel _UploadAttachmentPartial;
        private ServiceModels.PartialUploadInfoModel _InitAttachmentUpload;
        private List<ServiceModels.ResellerCustomerClientGroupDto> _GetClientTicketGroups;
        private List<ServiceModels.TaskEventDto> _GetDeviceEvents;
        private ServiceModels.CheckDeviceTicketsResult _CheckDeviceTicketsChanged;
        private List<ServiceModels.CommentDto> _GetPublicTicketCommentList;
        /// <summary>
        /// Count replies use int.MinValue instead of null to mean that no reply has arrived yet.
        /// </summary>
        private int _GetPublicTicketCommentCount;
        private List<ServiceModels.galrinorTicketDto> _GetDeviceTicketList;
        private int _GetDeviceTicketListFullCount;
        private ServiceModels.CommentDto _SendDeviceReplyComment;
        private ServiceModels.CommentDto _SendDeviceComment;
        private ServiceModels.galrinorTicketDto _SendDeviceTicket;
        private string _ipAddress;
        private Models.GatewayModel _gateway;
        internal Action<object, object> OnOffline;
        /// <summary>
        /// Source of _token; SetWebSocket, ReceiveSocketAnswer and Auth replace it at each stage of
        /// connecting.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        /// <summary>
        /// Device id taken from the peer's handshake answer in Auth.
        /// </summary>
        private Guid _deviceId;
        /// <summary>
        /// Nullable so GetServerTimeDifference can tell a zero difference from no reply at all.
        /// </summary>
        private TimeSpan? _GetServerTimeDifference;
        private Models.ClientUiSettingsDto _getClientUiSettings;
        /// <summary>
        /// Own address and peer address of the last connection that passed Auth in SetWebSocket.
        /// </summary>
        private string _ownIP;
        private string _url;
        /// <summary>
        /// Configuration code from the 0x1a reply; null while a request is waiting.
        /// </summary>
        private int? _triggerDeviceSettingsConfigurationCode;

        /// <summary>
        /// Creates an unconnected socket so the State checks in the request methods see a non-Open
        /// state and fail fast before any connection exists.
        /// </summary>
        public SocketInstance()
        {
            _client = new ClientWebSocket();
        }

        /// <summary>
        /// Raised with null sender and null arguments when the peer sends the 0xff disconnect
        /// frame.
        /// </summary>
        public event EventHandler Disconnected;
        /// <summary>
        /// Set while Init is connecting so a second Init call returns false instead of starting a
        /// parallel attempt; cleared when a connection attempt finishes.
        /// </summary>
        public bool PrepareToInit { get; internal set; }

        /// <summary>
        /// Sends the maintenance DTO as UTF-8 JSON under opcode 0x00 and waits for the peer's
        /// acknowledgement. Returns false when the socket is not open, the send fails, or no
        /// acknowledgement arrives within one minute; no data comes back, only the opcode in
        /// _updated.
        /// </summary>
        internal async Task<bool> SetMaintenace(ServiceModels.MaintenanceDto dto)
        {
            var json = JsonConvert.SerializeObject(dto);
            var body = Encoding.UTF8.GetBytes(json);

            // Drops an acknowledgement left by an earlier call so the loop below waits for the
            // reply to this one; List.Remove removes only the first matching entry.
            _updated.Remove(0x00);
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(body, 0x00);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                // Polls every 10 ms; the one-minute token only ends this loop, it does not cancel
                // the send or the receive loop.
                while (!_updated.Contains(0x00) && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                // Checked again rather than returning true, because the loop also exits on
                // timeout.
                return _updated.Contains(0x00);
            }
            else
                return false;
        }

        /// <summary>
        /// Same acknowledgement pattern as SetMaintenace, with opcode 0x01 and the
        /// deployment-mapping DTO as JSON payload.
        /// </summary>
        internal async Task<bool> SetDeploymentMapping(ServiceModels.DeploymentMappingDto dto)
        {
            var json = JsonConvert.SerializeObject(dto);
            var body = Encoding.UTF8.GetBytes(json);

            _updated.Remove(0x01);
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(body, 0x01);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (!_updated.Contains(0x01) && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                return _updated.Contains(0x01);
            }
            else
                return false;
        }

        /// <summary>
        /// Asks for the service list with opcode 0x02. The payload is a single zero byte, so the
        /// frame on the wire is the two bytes 0x02, 0x00. Returns null when nothing could be sent
        /// and throws when no reply arrives within one minute; a reply that does not deserialize
        /// becomes an empty list in StartReceive, which still ends the wait.
        /// </summary>
        internal async Task<List<ServiceModels.Service>> GetServices()
        {
            // Cleared first because the loop below treats any non-null value as this call's reply.
            _GetServices = null;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(new byte[1], 0x02);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (_GetServices == null && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                // Only null here after the one-minute timeout ran out.
                if (_GetServices == null)
                    throw new Exception();
                return _GetServices;
            }
            else
                return null;
        }

        /// <summary>
        /// Data request for opcode 0x03 following GetServices: one zero byte as payload, null if
        /// not sent, exception on timeout, and an empty AgbDataDto when the reply JSON fails to
        /// parse.
        /// </summary>
        internal async Task<ServiceModels.AgbDataDto> GetAgbData()
        {
            _GetAgbData = null;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(new byte[1], 0x03);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (_GetAgbData == null && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                if (_GetAgbData == null)
                    throw new Exception();
                return _GetAgbData;
            }
            else
                return null;
        }

        /// <summary>
        /// Data request for opcode 0x04; same send, wait and failure rules as GetServices.
        /// </summary>
        internal async Task<List<ServiceModels.ServiceDto>> GetServiceToWatch()
        {
            _GetServiceToWatch = null;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(new byte[1], 0x04);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (_GetServiceToWatch == null && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                if (_GetServiceToWatch == null)
                    throw new Exception();
                return _GetServiceToWatch;
            }
            else
                return null;
        }

        /// <summary>
        /// Data request for opcode 0x05; same send, wait and failure rules as GetServices.
        /// </summary>
        internal async Task<List<ServiceModels.AgentVersionInfo>> GetAllAgentVersionInfo()
        {
            _GetAllAgentVersionInfo = null;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(new byte[1], 0x05);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (_GetAllAgentVersionInfo == null && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                if (_GetAllAgentVersionInfo == null)
                    throw new Exception();
                return _GetAllAgentVersionInfo;
            }
            else
                return null;
        }


        /// <summary>
        /// Sends the given customizing DTO as JSON under opcode 0x06 and waits up to one minute for
        /// the peer's CustomizingDataDto; null if not sent, exception on timeout.
        /// </summary>
        internal async Task<ServiceModels.CustomizingDataDto> GetCustomizing(ServiceModels.CustomizingDataDto dto)
        {
            _GetCustomizing = null;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dto)), 0x06);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (_GetCustomizing == null && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                if (_GetCustomizing == null)
                    throw new Exception();
                return _GetCustomizing;
            }
            else
                return null;
        }

        /// <summary>
        /// Opcode 0x07 request with a one-byte zero payload; same rules as GetServices.
        /// </summary>
        internal async Task<ServiceModels.MaintenanceDto> GetMaintenance()
        {
            _GetMaintenance = null;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(new byte[1], 0x07);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (_GetMaintenance == null && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                if (_GetMaintenance == null)
                    throw new Exception();
                return _GetMaintenance;
            }
            else
                return null;
        }

        /// <summary>
        /// Sends a heartbeat as opcode 0x08 and waits for its acknowledgement. The payload is built
        /// from the global remote settings and device id at call time, so each beat carries the
        /// current values. Returns false when the socket is closed, the send fails or no
        /// acknowledgement arrives within a minute.
        /// </summary>
        internal async Task<bool> SendHeartBeat()
        {
            _updated.Remove(0x08);
            bool result = _client.State == WebSocketState.Open;
            if (result)
            {
                var dataModel = new ServiceModels.HeadHeartBeatData
                {
                    AreRemoteServicesActive = GlobalData.Settings.AreRemoteServicesActive,
                    IsRemoteActive = GlobalData.Settings.IsRemoteActive,
                    DeviceGuid = GlobalData.DeviceId,
                };
                result = await Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dataModel)), 0x08);
            }

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (!_updated.Contains(0x08) && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                return _updated.Contains(0x08);
            }
            else
                return false;
        }

        /// <summary>
        /// Sends the 16 raw bytes of the ticket id from Guid.ToByteArray under opcode 0x09, making
        /// a 17-byte frame, and returns whether the peer acknowledged within one minute.
        /// </summary>
        internal async Task<bool> DeleteTicketById(Guid ticketId)
        {
            _updated.Remove(0x09);
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(ticketId.ToByteArray(), 0x09);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (!_updated.Contains(0x09) && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                return _updated.Contains(0x09);
            }
            else
                return false;
        }

        /// <summary>
        /// Sends one attachment chunk model as JSON with opcode 0x0a and returns the peer's upload
        /// progress model; null when not sent, exception after one minute without a reply.
        /// </summary>
        internal async Task<ServiceModels.PartialUploadInfoModel> UploadAttachmentPartial(ServiceModels.PartialAttachmentPackageModel uploadModel)
        {
            _UploadAttachmentPartial = null;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(uploadModel)), 0x0a);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (_UploadAttachmentPartial == null && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                if (_UploadAttachmentPartial == null)
                    throw new Exception();
                return _UploadAttachmentPartial;
            }
            else
                return null;
        }

        /// <summary>
        /// Starts an attachment upload with opcode 0x0b; its reply lands in its own field, separate
        /// from UploadAttachmentPartial's, so the two calls do not consume each other's replies.
        /// </summary>
        internal async Task<ServiceModels.PartialUploadInfoModel> InitAttachmentUpload(ServiceModels.UploadAttachmentModel uploadModel)
        {
            _InitAttachmentUpload = null;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(uploadModel)), 0x0b);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (_InitAttachmentUpload == null && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                if (_InitAttachmentUpload == null)
                    throw new Exception();
                return _InitAttachmentUpload;
            }
            else
                return null;
        }

        /// <summary>
        /// Asks for the server time difference with opcode 0x19. Unlike the other data requests, a
        /// closed socket, failed send or timeout neither throws nor returns null but yields a zero
        /// TimeSpan, and an unparsable reply also becomes zero in StartReceive.
        /// </summary>
        internal async Task<TimeSpan> GetServerTimeDifference()
        {
            _GetServerTimeDifference = null;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(new byte[1], 0x19);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (!_GetServerTimeDifference.HasValue && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);
            }
            return _GetServerTimeDifference ?? new TimeSpan();
        }

        /// <summary>
        /// Sends the 16 bytes of the assignment Guid under opcode 0x1a and waits up to one minute
        /// for a four-byte integer code; a closed socket, failed send or timeout all fall back to
        /// the code below.
        /// </summary>
        internal async Task<int> TriggerDeviceSettingsConfigurationCode(Guid assignmentGuid)
        {
            _triggerDeviceSettingsConfigurationCode = null;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(assignmentGuid.ToByteArray(), 0x1a);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (!_triggerDeviceSettingsConfigurationCode.HasValue && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);
            }

            // -4 is the return code for failed. If in future its necessary to differ between no assignment is avviable an not getting the status the status error code must be changed.
            return _triggerDeviceSettingsConfigurationCode ?? -4;
        }

        /// <summary>
        /// Acknowledgement request for opcode 0x0c, but unlike the other acknowledgement methods it
        /// throws when no acknowledgement arrives within a minute, and returns false only when the
        /// frame could not be sent.
        /// </summary>
        internal async Task<bool> AddDeviceEvent(ServiceModels.TaskEventCreationModel creationModel)
        {
            _updated.Remove(0x0c);
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(creationModel)), 0x0c);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (!_updated.Contains(0x0c) && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                if (!_updated.Contains(0x0c))
                    throw new Exception();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Requests the client ticket groups for the global CustomerGroupId, sent as its 16 raw
        /// Guid bytes with opcode 0x0d; same reply rules as GetServices.
        /// </summary>
        internal async Task<List<ServiceModels.ResellerCustomerClientGroupDto>> GetClientTicketGroups()
        {
            _GetClientTicketGroups = null;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(GlobalData.CustomerGroupId.ToByteArray(), 0x0d);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (_GetClientTicketGroups == null && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                if (_GetClientTicketGroups == null)
                    throw new Exception();
                return _GetClientTicketGroups;
            }
            else
                return null;
        }

        /// <summary>
        /// Requests device task events with opcode 0x0e and, on success, moves
        /// GlobalData.LastEventLookup forward.
        /// </summary>
        internal async Task<List<ServiceModels.TaskEventDto>> GetDeviceEvents(ServiceModels.DeviceTaskEventRequestModel dtrm)
        {
            _GetDeviceEvents = null;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dtrm)), 0x0e);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));
                // Taken before waiting, so the stored lookup time marks when the request began
                // rather than when the reply arrived.
                var lastLookupBck = DateTimeOffset.Now;
                while (_GetDeviceEvents == null && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                if (_GetDeviceEvents == null)
                    throw new Exception();
                // Two seconds are subtracted as overlap: a request started at 10:00:05 stores
                // 10:00:03. Not updated when the call throws or returns null.
                GlobalData.LastEventLookup = lastLookupBck.AddSeconds(-2);
                return _GetDeviceEvents;
            }
            else
                return null;
        }

        /// <summary>
        /// Sends the check model as JSON with opcode 0x0f and returns the peer's change result;
        /// same reply rules as GetServices.
        /// </summary>
        internal async Task<ServiceModels.CheckDeviceTicketsResult> CheckDeviceTicketsChanged(ServiceModels.CheckDeviceTicketRequestModel model)
        {
            _CheckDeviceTicketsChanged = null;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(model)), 0x0f);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (_CheckDeviceTicketsChanged == null && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                if (_CheckDeviceTicketsChanged == null)
                    throw new Exception();
                return _CheckDeviceTicketsChanged;
            }
            else
                return null;
        }

        /// <summary>
        /// Requests public comments with opcode 0x10 and wraps the received list in a new
        /// ObservableCollection, so callers get their own collection rather than the reply field.
        /// </summary>
        internal async Task<ObservableCollection<ServiceModels.CommentDto>> GetPublicTicketCommentList(ServiceModels.CommentRequestModel model)
        {
            _GetPublicTicketCommentList = null;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(model)), 0x10);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (_GetPublicTicketCommentList == null && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                if (_GetPublicTicketCommentList == null)
                    throw new Exception();
                return new ObservableCollection<ServiceModels.CommentDto>(_GetPublicTicketCommentList);
            }
            else
                return null;
        }

        /// <summary>
        /// Requests a comment count with opcode 0x11; null means not sent or a reply that was not a
        /// count, an exception means no reply within a minute.
        /// </summary>
        internal async Task<int?> GetPublicTicketCommentCount(Guid taskId, bool includeRelpies)
        {
            _GetPublicTicketCommentCount = int.MinValue;
            // Payload is 17 bytes: the 16 Guid bytes of taskId, then 0x00 when replies are
            // included and 0x01 when they are not; with the opcode the frame is 18 bytes.
            byte[] body = new byte[16 + 1];
            Buffer.BlockCopy(taskId.ToByteArray(), 0, body, 0, 16);
            body[16] = (byte)(includeRelpies ? 0x00 : 0x01);

            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(body, 0x11);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                // Waits while the field still holds the int.MinValue marker set above.
                while (_GetPublicTicketCommentCount == int.MinValue && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                if (_GetPublicTicketCommentCount == int.MinValue)
                    throw new Exception();
                // StartReceive increments the field when the reply is not exactly four bytes,
                // turning int.MinValue into int.MinValue + 1, which is -2147483647; that value is
                // reported as null rather than as a count.
                if (_GetPublicTicketCommentCount == -2147483647)
                    return null;
                else
                    return _GetPublicTicketCommentCount;
            }
            else
                return null;
        }

        /// <summary>
        /// Requests the device ticket list with opcode 0x12 and returns it copied into a new
        /// ObservableCollection; same reply rules as GetServices.
        /// </summary>
        internal async Task<ObservableCollection<ServiceModels.galrinorTicketDto>> GetDeviceTicketList(ServiceModels.DeviceTicketRequestModel model)
        {
            _GetDeviceTicketList = null;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(model)), 0x12);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (_GetDeviceTicketList == null && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                if (_GetDeviceTicketList == null)
                    throw new Exception();
                return new ObservableCollection<ServiceModels.galrinorTicketDto>(_GetDeviceTicketList);
            }
            else
                return null;
        }

        /// <summary>
        /// Same count protocol as GetPublicTicketCommentCount with opcode 0x13 and the request
        /// model as JSON: a four-byte reply is the count, any other length reports null, and no
        /// reply within a minute throws.
        /// </summary>
        internal async Task<int?> GetDeviceTicketListFullCount(ServiceModels.DeviceTicketRequestModel model)
        {
            _GetDeviceTicketListFullCount = int.MinValue;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(model)), 0x13);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (_GetDeviceTicketListFullCount == int.MinValue && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                if (_GetDeviceTicketListFullCount == int.MinValue)
                    throw new Exception();
                if (_GetDeviceTicketListFullCount == -2147483647)
                    return null;
                else
                    return _GetDeviceTicketListFullCount;
            }
            else
                return null;
        }

        /// <summary>
        /// Posts a reply comment with opcode 0x14 and returns the comment the peer sends back.
        /// </summary>
        internal async Task<ServiceModels.CommentDto> SendDeviceReplyComment(ServiceModels.CommentReplyDto myComment)
        {
            _SendDeviceReplyComment = null;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(myComment)), 0x14);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (_SendDeviceReplyComment == null && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                if (_SendDeviceReplyComment == null)
                    throw new Exception();
                // A returned comment whose CommentId is Guid.Empty yields null, the same result
                // callers see when nothing could be sent.
                if (_SendDeviceReplyComment.CommentId == Guid.Empty)
                    return null;
                else
                    return _SendDeviceReplyComment;
            }
            else
                return null;
        }

        /// <summary>
        /// Posts a new comment with opcode 0x15; unlike SendDeviceReplyComment, the returned
        /// comment is passed on without checking its id.
        /// </summary>
        internal async Task<ServiceModels.CommentDto> SendDeviceComment(ServiceModels.CreateCommentDto myComment)
        {
            _SendDeviceComment = null;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(myComment)), 0x15);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (_SendDeviceComment == null && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                if (_SendDeviceComment == null)
                    throw new Exception();
                else
                    return _SendDeviceComment;
            }
            else
                return null;
        }

        /// <summary>
        /// Acknowledgement request for opcode 0x16 carrying the access-state change as JSON; false
        /// when closed, unsent or unacknowledged within a minute.
        /// </summary>
        internal async Task<bool> UpdateTicketAccessState(ServiceModels.ChangeDeviceTicketAccessState editTicket)
        {
            _updated.Remove(0x16);
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(editTicket)), 0x16);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (!_updated.Contains(0x16) && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                return _updated.Contains(0x16);
            }
            else
                return false;
        }

        /// <summary>
        /// Creates a ticket with opcode 0x17 and returns the ticket model sent back by the peer;
        /// null when not sent, exception when no reply arrives within a minute.
        /// </summary>
        internal async Task<ServiceModels.galrinorTicketDto> SendDeviceTicket(ServiceModels.CreateDeviceTicketDto myTicket)
        {
            _SendDeviceTicket = null;
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(myTicket)), 0x17);

            if (result)
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));

                while (_SendDeviceTicket == null && !tokenSource.Token.IsCancellationRequested)
                    await Task.Delay(10);

                if (_SendDeviceTicket == null)
                    throw new Exception();
                return _SendDeviceTicket;
            }
            else
                return null;
        }
        /// <returns>returns if connection auth was successfully</returns>
        private async Task<bool> Connect(string ownIP, string url)
        {
            // Opens a new socket to url with a two-minute connect limit and runs the handshake; on
            // success sends the text App once more as a binary frame with a one-minute limit. A
            // connect failure throws to the caller, while a handshake failure closes the socket
            // with PolicyViolation and returns false.
            _client = new ClientWebSocket();
            var src = new CancellationTokenSource();
            src.CancelAfter(new TimeSpan(0, 2, 0));
            await _client.ConnectAsync(new Uri(url), src.Token);

            if (await Auth(ownIP, url))
            {
                var message = Encoding.UTF8.GetBytes("App");

                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));
                // Clears the Init guard once the handshake has passed.
                PrepareToInit = false;
                try
                {
                    await _client.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Binary, true, tokenSource.Token); // WebSocketMessageType.Text -> sending an image you have to use WebSocketMessageType.Binary
                }
                catch (Exception ex)
                {
                    GlobalData.logger.Error("auth socket client ex:" + ex.Message);
                    return false;
                }

                return true;
            }

            // The connect token's two minutes count from before the connect, so a new source
            // bounds the close on its own.
            src = new CancellationTokenSource();
            src.CancelAfter(new TimeSpan(0, 2, 0));
            try
            {
                await _client.CloseAsync(WebSocketCloseStatus.PolicyViolation, "auth excteption", src.Token);
                return false;
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("Socket client close port:  ex:" + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Requests UI settings with opcode 0x18 and falls back to a locally cached copy. It polls
        /// every 100 ms for up to two minutes, twice the limit of the other requests, and throws
        /// when that limit passes; the do-while waits at least one interval even if the reply is
        /// already there.
        /// </summary>
        internal async Task<Models.ClientUiSettings> GetClientUiSettings()
        {
            _getClientUiSettings = null;
            var tokenSource = new CancellationTokenSource();
            tokenSource.CancelAfter(new TimeSpan(0, 2, 0));
            bool result = _client.State == WebSocketState.Open;
            if (result)
                result = await Send(new byte[1], 0x18);

            if (result)
            {
                do
                {
                    await Task.Delay(100);
                } while (_getClientUiSettings == null && !tokenSource.IsCancellationRequested);

                if (tokenSource.IsCancellationRequested)
                    throw new Exception();

                // Defaults used when the peer sent no settings and no cached file exists: every
                // feature stays enabled.
                Models.ClientUiSettings uiSettings = new Models.ClientUiSettings
                {
                    DisableMainWindow = false,
                    DisableCreateTickets = false,
                    DisableOpenSettings = false
                };

                // Non-empty settings JSON from the peer is written to the local cache file before
                // use, so a later reply with empty JSON can fall back to these settings.
                if (!string.IsNullOrEmpty(_getClientUiSettings.Settings_Json))
                {
                    File.WriteAllText(GlobalData.LOCAL_UISETTINGS_FILE, _getClientUiSettings.Settings_Json);
                    uiSettings = JsonConvert.DeserializeObject<Models.ClientUiSettings>(_getClientUiSettings.Settings_Json);

                }
                else if (File.Exists(GlobalData.LOCAL_UISETTINGS_FILE))
                {
                    // No settings from the peer: the last cached copy is loaded instead.
                    uiSettings = JsonConvert.DeserializeObject<Models.ClientUiSettings>(File.ReadAllText(GlobalData.LOCAL_UISETTINGS_FILE));
                }


                return uiSettings;
            }
            else
                return null;
        }
        /// <summary>
        /// Start receiving messages from panel
        /// </summary>
        private async Task StartReceive()
        {
            // Runs until _token is cancelled or a receive fails while the socket is no longer
            // open. Each frame of two or more bytes is split into its opcode byte and payload and
            // routed by opcode: acknowledgement opcodes add to _updated, data opcodes fill the
            // reply field their request method polls.
            while (!_token.IsCancellationRequested)
            {
                var data = await ReceiveMessage();

                // A null read with the socket still open is skipped and the loop reads again.
                if (data == null && _client.State != WebSocketState.Open)
                    break;

                // Frames of a single byte are ignored, so every reply, acknowledgements included,
                // needs at least one payload byte to be noticed.
                if (data != null && data.Length > 1)
                {
                    _disconnectedPaket = 0;

                    // Strips the opcode: a frame of 0x02 followed by n JSON bytes yields an n-byte
                    // message.
                    var message = new byte[data.Length - 1];
                    Buffer.BlockCopy(data, 1, message, 0, message.Length);

                    switch (data[0])
                    {
                        case 0x00: //SetMaintenace
                            _updated.Add(0x00);
                            break;
                        case 0x01: //SetDeploymentMapping
                            _updated.Add(0x01);
                            break;
                        case 0x02: //list of services
                            // Here and in the data cases below, a parse failure stores an empty
                            // object instead of leaving null, so the waiting request ends with an
                            // empty result rather than running out its minute and throwing.
                            try
                            {
                                _GetServices = JsonConvert.DeserializeObject<List<ServiceModels.Service>>(Encoding.UTF8.GetString(message));
                            }
                            catch
                            {
                                _GetServices = new List<ServiceModels.Service>();
                            }
                            break;
                        case 0x03: //GetAgbData
                            try
                            {
                                _GetAgbData = JsonConvert.DeserializeObject<ServiceModels.AgbDataDto>(Encoding.UTF8.GetString(message));
                            }
                            catch
                            {
                                _GetAgbData = new ServiceModels.AgbDataDto();
                            }
                            break;
                        case 0x04: //GetServiceToWatch
                            try
                            {
                                _GetServiceToWatch = JsonConvert.DeserializeObject<List<ServiceModels.ServiceDto>>(Encoding.UTF8.GetString(message));
                            }
                            catch
                            {
                                _GetServiceToWatch = new List<ServiceModels.ServiceDto>();
                            }
                            break;
                        case 0x05: //GetAllAgentVersionInfo
                            try
                            {
                                _GetAllAgentVersionInfo = JsonConvert.DeserializeObject<List<ServiceModels.AgentVersionInfo>>(Encoding.UTF8.GetString(message));
                            }
                            catch
                            {
                                _GetAllAgentVersionInfo = new List<ServiceModels.AgentVersionInfo>();
                            }
                            break;

                        case 0x06: //GetCustomizing
                            try
                            {
                                _GetCustomizing = JsonConvert.DeserializeObject<ServiceModels.CustomizingDataDto>(Encoding.UTF8.GetString(message));
                            }
                            catch
                            {
                                _GetCustomizing = new ServiceModels.CustomizingDataDto();
                            }
                            break;
                        case 0x07: //GetMaintenance
                            try
                            {
                                _GetMaintenance = JsonConvert.DeserializeObject<ServiceModels.MaintenanceDto>(Encoding.UTF8.GetString(message));
                            }
                            catch
                            {
                                _GetMaintenance = new ServiceModels.MaintenanceDto();
                            }
                            break;
                        case 0x08: //SendHeartBeat
                            _updated.Add(0x08);
                            break;
                        case 0x09: //DeleteTicket
                            _updated.Add(0x09);
                            break;
                        case 0x0a: //UploadAttachmentPartial
                            try
                            {
                                _UploadAttachmentPartial = JsonConvert.DeserializeObject<ServiceModels.PartialUploadInfoModel>(Encoding.UTF8.GetString(message));
                            }
                            catch
                            {
                                _UploadAttachmentPartial = new ServiceModels.PartialUploadInfoModel();
                            }
                            break;
                        case 0x0b: //InitAttachmentUpload
                            try
                            {
                                _InitAttachmentUpload = JsonConvert.DeserializeObject<ServiceModels.PartialUploadInfoModel>(Encoding.UTF8.GetString(message));
                            }
                            catch
                            {
                                _InitAttachmentUpload = new ServiceModels.PartialUploadInfoModel();
                            }
                            break;
                        case 0x0c: //AddDeviceEvent
                            _updated.Add(0x0c);
                            break;
                        case 0x0d: //GetClientTicketGroups
                            try
                            {
                                _GetClientTicketGroups = JsonConvert.DeserializeObject<List<ServiceModels.ResellerCustomerClientGroupDto>>(Encoding.UTF8.GetString(message));
                            }
                            catch
                            {
                                _GetClientTicketGroups = new List<ServiceModels.ResellerCustomerClientGroupDto>();
                            }
                            break;
                        case 0x0e: //GetDeviceEvents
                            try
                            {
                                _GetDeviceEvents = JsonConvert.DeserializeObject<List<ServiceModels.TaskEventDto>>(Encoding.UTF8.GetString(message));
                            }
                            catch
                            {
                                _GetDeviceEvents = new List<ServiceModels.TaskEventDto>();
                            }
                            break;
                        case 0x0f: //CheckDeviceTicketsChanged
                            try
                            {
                                _CheckDeviceTicketsChanged = JsonConvert.DeserializeObject<ServiceModels.CheckDeviceTicketsResult>(Encoding.UTF8.GetString(message));
                            }
                            catch
                            {
                                _CheckDeviceTicketsChanged = new ServiceModels.CheckDeviceTicketsResult();
                            }
                            break;
                        case 0x10: //GetPublicTicketCommentList
                            try
                            {
                                _GetPublicTicketCommentList = JsonConvert.DeserializeObject<List<ServiceModels.CommentDto>>(Encoding.UTF8.GetString(message));
                            }
                            catch
                            {
                                _GetPublicTicketCommentList = new List<ServiceModels.CommentDto>();
                            }
                            break;
                        case 0x11:
                            // Exactly four bytes are read as an Int32 in the machine's byte order;
                            // any other length bumps the field off int.MinValue so the waiting
                            // request stops and reports null.
                            if (message.Length == 4)
                            {
                                _GetPublicTicketCommentCount = BitConverter.ToInt32(message, 0);
                            }
                            else
                            {
                                _GetPublicTicketCommentCount++;
                            }
                            break;
                        case 0x12:
                            try
                            {
                                _GetDeviceTicketList = JsonConvert.DeserializeObject<List<ServiceModels.galrinorTicketDto>>(Encoding.UTF8.GetString(message));
                            }
                            catch
                            {
                                _GetDeviceTicketList = new List<ServiceModels.galrinorTicketDto>();
                            }
                            break;
                        case 0x13:
                            // Same four-byte rule as the comment count above, for the full ticket
                            // count.
                            if (message.Length == 4)
                            {
                                _GetDeviceTicketListFullCount = BitConverter.ToInt32(message, 0);
                            }
                            else
                            {
                                _GetDeviceTicketListFullCount++;
                            }
                            break;
                        case 0x14:
                            try
                            {
                                _SendDeviceReplyComment = JsonConvert.DeserializeObject<ServiceModels.CommentDto>(Encoding.UTF8.GetString(message));
                            }
                            catch
                            {
                                _SendDeviceReplyComment = new ServiceModels.CommentDto();
                            }
                            break;
                        case 0x15:
                            _SendDeviceComment = null;
                            try
                            {
                                _SendDeviceComment = JsonConvert.DeserializeObject<ServiceModels.CommentDto>(Encoding.UTF8.GetString(message));
                            }
                            catch
                            {
                                _SendDeviceComment = new ServiceModels.CommentDto();
                            }
                            break;
                        case 0x16: //UpdateTicketAccessState
                            _updated.Add(0x16);
                            break;
                        case 0x17:
                            _SendDeviceTicket = null;
                            try
                            {
                                _SendDeviceTicket = JsonConvert.DeserializeObject<ServiceModels.galrinorTicketDto>(Encoding.UTF8.GetString(message));
                            }
                            catch
                            {
                                _SendDeviceTicket = new ServiceModels.galrinorTicketDto();
                            }
                            break;
                        case 0x18:
                            try
                            {
                                _getClientUiSettings = JsonConvert.DeserializeObject<Models.ClientUiSettingsDto>(Encoding.UTF8.GetString(message));
                            }
                            catch
                            {
                                _getClientUiSettings = new Models.ClientUiSettingsDto();
                            }
                            break;
                        case 0x19:
                            try
                            {
                                // The payload must be a JSON TimeSpan value, for example
                                // "01:30:00" for ninety minutes; anything else stores a zero
                                // difference.
                                _GetServerTimeDifference = JsonConvert.DeserializeObject<TimeSpan>(Encoding.UTF8.GetString(message));
                            }
                            catch
                            {
                                _GetServerTimeDifference = new TimeSpan();
                            }
                            break;
                        case 0x1a:
                            try
                            {
                                // Reads the first four bytes as the code; a payload shorter than
                                // four bytes makes BitConverter throw and the catch stores the
                                // failure code, while longer payloads use only their first four
                                // bytes.
                                _triggerDeviceSettingsConfigurationCode = BitConverter.ToInt32(message, 0);
                            }
                            catch
                            {
                                _triggerDeviceSettingsConfigurationCode = -4;
                            }
                            break;
                        // After a successful handshake _src owns _token, so cancelling it ends
                        // this loop and makes later Send calls return false; the event then
                        // informs subscribers that the peer ended the session.
                        case 0xff: //Disconnect
                            _src?.Cancel();
                            Disconnected?.Invoke(null, null);
                            break;
                        default:
                            break;
                    }
                }

            }
        }

        /// <summary>
        /// Reads one complete WebSocket message into memory, fragment by fragment through an 8 KB
        /// buffer: a 20 000-byte message arrives as chunks of at most 8192 bytes that are appended
        /// in order. Returns null when a receive throws, including cancellation of _token.
        /// </summary>
        private async Task<byte[]> ReceiveMessage()
        {
            ArraySegment<Byte> buffer = new ArraySegment<Byte>(new Byte[8192]);
            WebSocketReceiveResult result = null;
            using (var ms = new MemoryStream())
            {
                do
                {
                    try
                    {
                        result = await _client.ReceiveAsync(buffer, _token);
                        // Appends only the bytes received in this fragment; result.Count can be
                        // smaller than the buffer.
                        ms.Write(buffer.Array, buffer.Offset, result.Count);
                    }
                    catch (Exception)
                    {
                        // The loop stops here; the check below then returns null, because result
                        // is either still null or holds a fragment that did not end the message.
                        break;
                    }

                } while (!result.EndOfMessage);

                if (result is null || !result.EndOfMessage)
                    return null;

                ms.Seek(0, SeekOrigin.Begin);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Lists the IPv4 addresses of every network interface that is up, as dotted strings.
        /// Returns null if the interfaces cannot be enumerated; interfaces whose properties cannot
        /// be read are skipped.
        /// </summary>
        private List<string> GetIP()
        {
            NetworkInterface[] networkInterfaces = null;

            try
            {
                networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch
            {
                return null;
            }
            if (networkInterfaces != null)
            {
                networkInterfaces = networkInterfaces.Where(y => y.OperationalStatus == OperationalStatus.Up).ToArray();


                List<string> listIps = new List<string>();
                foreach (NetworkInterface adapter in networkInterfaces)
                {
                    IPInterfaceProperties properties = null;
                    try
                    {
                        properties = adapter.GetIPProperties();
                    }
                    catch
                    {
                        continue;
                    }


                    if (properties != null)
                    {
                        // Only IPv4 addresses are kept; callers compare them by their first three
                        // dotted parts.
                        List<string> ips = properties.UnicastAddresses.Where(y => y.Address.AddressFamily == AddressFamily.InterNetwork).Select(y => y.Address.ToString()).ToList();
                        if (ips != null && ips.Count > 0)
                        {
                            listIps.AddRange(ips);
                        }
                    }
                }

                return listIps;
            }
            return null;
        }


        private async Task<bool> Disconnect()
        {
            return true;
        }

        internal async Task<bool> Init(string ipAddress, int port = 80)
        {
            bool result = false;
            if (!PrepareToInit)
            {
                PrepareToInit = true;

                result = await SetWebSocket(ipAddress, GetIP().FirstOrDefault(y => y.StartsWith(String.Join(".", ipAddress.Split('.').Take(3)))), port);

                PrepareToInit = false;
            }
            return result;
        }


        /// <summary>
        /// Waits for the file watcher to decide how to connect. With ipAddress null the local
        /// addresses from GetIP are used for matching. Only with onWait is the wait limited to two
        /// minutes; otherwise it lasts until the watcher sets _inWait. Returns true only when a
        /// connection through an alternate address succeeded.
        /// </summary>
        public async Task<bool> StartWaiting(List<string> ipAddress, int port, bool onWait = false)
        {
            if (ipAddress is null)
                ipAddress = GetIP();

            var tokenSource = new CancellationTokenSource();
            // Reset so an outcome from an earlier wait does not end this one at once.
            _inWait = null;
            if (onWait)
                tokenSource.CancelAfter(new TimeSpan(0, 2, 0));
            // The watcher is set up on another task and not awaited; its results reach the loop
            // below only through _inWait.
            Task.Factory.StartNew(() =>
            {
                StartWaitingTest(ipAddress, port);
            });

            do
            {
                await Task.Delay(100);
            } while (!_inWait.HasValue && !tokenSource.IsCancellationRequested);


            // Clears the Init guard whatever the outcome.
            PrepareToInit = false;

            return _inWait.HasValue && _inWait.Value;
        }


        private void StartWaitingTest(List<string> localAddress, int port)
        {


            // Watches the ServiceSecurity folder under the common application data path, including
            // subfolders, for files named ip.rc; each Created or Changed event starts
            // StartFileWatscher on a new task, so several events can trigger several evaluations.
            FileSystemWatcher watcher = new FileSystemWatcher(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ServiceSecurity")
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.CreationTime,
            };


            watcher.Changed += async (e, a) => await Task.Factory.StartNew(async () => await StartFileWatscher(localAddress, port));
            watcher.Created += async (e, a) =>
            {
                await Task.Factory.StartNew(async () => await StartFileWatscher(localAddress, port));
            };
            watcher.Filter = "ip.rc";
            watcher.IncludeSubdirectories = true;
            watcher.EnableRaisingEvents = true;


        }

        /// <summary>
        /// Evaluates ip.rc after a 100 ms delay. If the file names a gateway or offline gateway,
        /// the global gateway flag is set and the wait ends with false. Otherwise each alternate
        /// IPv4 address not seen before is tried in order, skipping 127.0.0.x and addresses with no
        /// local address on the same prefix; the first successful connection stores the list and
        /// ends the wait with true.
        /// </summary>
        private async Task StartFileWatscher(List<string> localAddress, int port)
        {
            await Task.Delay(100);
            string data = null;
            try
            {
                data = File.ReadAllText(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ServiceSecurity\ip.rc");
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("SocketInstance startwaiting ex:" + ex.Message);
                // A read failure leaves _inWait unchanged, so StartWaiting keeps waiting for the
                // next file event or its timeout.
                return;
            }
            // A null parse result ends the evaluation without touching _inWait.
            var modelGateway = Models.GatewayModel.GetData(data);
            if (modelGateway != null)
            {
                if (modelGateway.IsGateway || modelGateway.IsOfflineGateway)
                {
                    // Assigned the same condition that chose this branch, so it is true here.
                    GlobalData.IsGatewayActivated = modelGateway.IsGateway || modelGateway.IsOfflineGateway;
                    _inWait = false;
                }
                else if (GlobalData.AlternativeIps != null && modelGateway.AlternateIPList != null && modelGateway.AlternateIPList.Count > 0)
                {
                    // Only addresses not already in GlobalData.AlternativeIps are tried; when that
                    // global list is null the whole branch is skipped and _inWait stays null.
                    var alertivIps = modelGateway.AlternateIPList.Where(y => !GlobalData.AlternativeIps.Contains(y)).ToList();
                    if (alertivIps.Count > 0)
                    {
                        foreach (var item in alertivIps)
                        {
                            if (IPAddress.TryParse(item, out IPAddress tmpIP))
                            {
                                if (tmpIP.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    if (!item.Contains("127.0.0."))
                                    {
                                        var local = localAddress.FirstOrDefault(y => item.Contains(String.Join(".", y.Split('.').Take(3))));
                                        if (local != null)
                                        {
                                            if (await SetWebSocket(item, local, port))
                                            {
                                                // Storing the whole list makes all these addresses
                                                // count as known on the next file event.
                                                GlobalData.AlternativeIps = modelGateway.AlternateIPList;
                                                _inWait = true;
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Every new address failed or had no matching local address.
                        _inWait = false;
                    }
                    else
                        _inWait = false;
                }
            }
        }

        private X509Certificate2 GetClientCertificate()
        {
            return null;
        }

        /// <returns>true if connection can be used</returns>
        private async Task<bool> SetWebSocket(string clientIP, string ownIP, int port)
        {
            // Builds a fresh socket and a token source without timeout for this attempt. The steps
            // are connect, check state, read the peer's first message, follow its other-address
            // hint, then run Auth.
            _client = new ClientWebSocket();
            _tokenSource = new CancellationTokenSource();
            _token = _tokenSource.Token;
            var startTimer = DateTime.Now;
            var certificate = GetClientCertificate();
            // With a client certificate the secure wss scheme is used, otherwise plain ws; the
            // port is appended after a colon.
            if (certificate != null)
            {
                try
                {
                    await _client.ConnectAsync(new Uri("wss://" + clientIP + ":" + port), _token);
                }
                catch
                {
                    // A failed connect prints the elapsed seconds to the console and returns
                    // false.
                    Console.WriteLine((DateTime.Now - startTimer).TotalSeconds);
                    return false;
                }

                try
                {
                    _client.Options.ClientCertificates.Add(certificate);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.Error("SetWebSocket ex" + ex.Message);
                    return false;
                }
            }
            else
            {
                try
                {
                    await _client.ConnectAsync(new Uri("ws://" + clientIP + ":" + port), _token);
                }
                catch
                {
                    Console.WriteLine((DateTime.Now - startTimer).TotalSeconds);
                    return false;
                }
            }

            GlobalData.logger.Debug("connection state: " + _client.State);

            // A socket still Connecting gets one extra two-second grace period; any other non-Open
            // state fails immediately.
            if (_client.State != WebSocketState.Open)
            {
                if (_client.State == WebSocketState.Connecting)
                {
                    await Task.Delay(2000);
                    if (_client.State != WebSocketState.Open)
                    {
                        GlobalData.logger.Debug("connection state: " + _client.State);
                        return false;
                    }
                }
                else
                {

                    GlobalData.logger.Debug("connection state: " + _client.State);
                    return false;
                }
            }

            // The default pair (false, null) means no usable first message; that case goes on to
            // Auth rather than failing.
            KeyValuePair<bool, string> result = new KeyValuePair<bool, string>();
            try
            {
                result = await ReceiveSocketAnswer(clientIP, ownIP);
            }
            catch
            {
                return false;
            }

            // Reached when the first message passed its checks with CanConnectCommand set and
            // carried a non-empty OtherIpAddress.
            if (!result.Key && !string.IsNullOrEmpty(result.Value))
            {
                var ipsplit = result.Value.Split('.');
                // Compares the first three dotted parts of ownIP with those of the other address;
                // when they match, the method ends with an exception to the caller instead of a
                // result.
                if (String.Join(".", ownIP.Split('.').Take(3)) == string.Join(".", ipsplit.Take(3).ToArray()))
                {
                    var tmpPort = Int32.Parse(ipsplit.LastOrDefault());
                    throw new Exception(ipsplit.ToString());
                }
                else
                {
                    try
                    {
                        // Otherwise this socket is closed normally, close errors are ignored, and
                        // the attempt returns false.
                        await _client.CloseAsync(WebSocketCloseStatus.NormalClosure, "newConnect", _token);
                    }
                    catch
                    {

                    }
                    return false;
                }
            }

            // On success both addresses are remembered and the Init guard is cleared; Auth has
            // already started the receive loop by then.
            if (await Auth(ownIP, clientIP))
            {
                var tokenSource = new CancellationTokenSource();
                tokenSource.CancelAfter(new TimeSpan(0, 1, 0));
                _ownIP = ownIP;
                _url = clientIP;

                PrepareToInit = false;
                return true;
            }
            try
            {
                // Failed handshake: the socket is closed with PolicyViolation, and the result is
                // false whether or not the close succeeds.
                await _client.CloseAsync(WebSocketCloseStatus.PolicyViolation, "auth excteption", _token);
                return false;
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("Socket client close port: " + port + " ex:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the peer's first message within two minutes and checks it: it must parse as an
        /// auth question whose Url equals host and whose Host equals url, and whose Key equals
        /// CreateToken(). SetWebSocket passes the peer address as url and its own as host, so the
        /// peer's Url must be this side's address. A passing message yields (not CanConnectCommand,
        /// OtherIpAddress); anything else yields (false, null).
        /// </summary>
        private async Task<KeyValuePair<bool, string>> ReceiveSocketAnswer(string url, string host)
        {
            _tokenSource = new CancellationTokenSource();
            _tokenSource.CancelAfter(new TimeSpan(0, 2, 0));
            _token = _tokenSource.Token;
            var data = await ReceiveMessage();
            if (_token.IsCancellationRequested || data == null || data.Length == 0)
            {
                // A fresh token without timeout replaces the two-minute one on every exit path, so
                // later sends and receives are not cut off by this limit.
                _tokenSource = new CancellationTokenSource();

                _token = _tokenSource.Token;
                return new KeyValuePair<bool, string>();
            }


            Models.RemoteModel.StandartKey model = null;
            try
            {
                model = AuthHeader.GetAuthQuestion(data);
            }
            catch (Exception ex)
            {
                // The error is only logged; model stays null and the default pair is returned
                // below.
                GlobalData.logger.Error("SocketClient ReceiveSocketAnswer ex:" + ex.Message);

            }

            _tokenSource = new CancellationTokenSource();
            _token = _tokenSource.Token;
            if (model != null && model.Url == host && model.Host == url)
            {
                if (model.Key == CreateToken())
                {
                    return new KeyValuePair<bool, string>(!model.CanConnectCommand, model.OtherIpAddress); ;
                }
            }
            return new KeyValuePair<bool, string>();
        }

        /// <summary>
        /// Sends the handshake as a text frame built from both addresses, the device id and
        /// CreateToken(), after a two-second pause, then reads one reply and accepts when its
        /// AnswerMessage equals CreateToken(). On success it sends the text App, moves the current
        /// token source to _src and starts StartReceive in the background, so only authenticated
        /// connections process opcode frames.
        /// </summary>
        private async Task<bool> Auth(string ownIP, string clientIP)
        {
            bool? authificated;

            var message = AuthHeader.CreateHandshake(clientIP, ownIP, "CreateHandshake", GlobalData.DeviceId, CreateToken());

            authificated = null;

            await Task.Delay(2000);

            try
            {
                // Awaiting the ContinueWith result finishes once the async lambda reaches its
                // first await, not when it has set authificated, so the loop below waits for that
                // value.
                await _client.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Text, true, _token).ContinueWith(async (e) =>
                {
                    if (_client.State == WebSocketState.Open)
                    {
                        var data = await ReceiveMessage();
                        if (data != null && data.Length != 0)
                        {
                            var answer = AuthHeader.GetAnswer(data);
                            if (answer != null)
                            {
                                authificated = CreateToken() == answer.AnswerMessage;
                                GlobalData.logger.Debug("answer " + authificated);
                                _deviceId = answer.DeviceId;
                            }
                            else
                            {
                                authificated = false;
                                GlobalData.logger.Debug("answer not" + authificated);
                            }
                        }
                        else
                        {
                            authificated = false;
                        }
                    }
                    else
                    {
                        authificated = false;
                    }

                });

                // Ends on an answer or when _token is cancelled; the continuation sets false when
                // the socket is closed or the reply is empty or unreadable, so the wait ends after
                // one read.
                while (authificated == null && !_token.IsCancellationRequested)
                {
                    await Task.Delay(10);
                }

                GlobalData.logger.Debug("answer is" + _token.IsCancellationRequested);

                if (authificated.HasValue && authificated.Value)
                {
                    var message2 = Encoding.UTF8.GetBytes("App");
                    var newToken = new CancellationTokenSource();
                    try
                    {
                        await _client.SendAsync(new ArraySegment<byte>(message2), WebSocketMessageType.Text, true, newToken.Token);
                    }
                    catch (Exception)
                    {
                        return false;

                    }
                    // _src now owns the token that the receive loop and Send use, so the 0xff
                    // frame can cancel them; _tokenSource gets a new source that no longer
                    // controls _token.
                    _src = _tokenSource;
                    _tokenSource = new CancellationTokenSource();
                    // Started without awaiting so Auth can return while the loop keeps reading.
                    Task.Factory.StartNew(async () =>
                    {
                        await StartReceive();
                    });
                }

                return authificated.HasValue && authificated.Value;
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("get answer message ex:" + ex.Message);
                return false;
            }


        }

        /// <summary>
        /// Prefixes the payload with its opcode byte: a 16-byte Guid sent as opcode 0x09 becomes
        /// the 17-byte frame 0x09 followed by the Guid bytes.
        /// </summary>
        private async Task<bool> Send(byte[] body, byte type)
        {
            byte[] bodyModel = new byte[body.Length + 1];
            bodyModel[0] = type;
            Buffer.BlockCopy(body, 0, bodyModel, 1, body.Length);
            return await Send(bodyModel);
        }

        private async Task<bool> Send(byte[] body)
        {
            // Sends the bytes as one binary message under _token; returns false instead of
            // throwing when the socket is not open or the send fails, including after _src was
            // cancelled.
            if (_client.State == WebSocketState.Open)
            {
                try
                {
                    await _client.SendAsync(new ArraySegment<byte>(body), WebSocketMessageType.Binary, true, _token); // WebSocketMessageType.Text -> sending an image you have to use WebSocketMessageType.Binary 
                    return true;
                }
                catch (Exception)
                {
                    return false;

                }
            }
            else
                return false;
        }

        /// <summary>
        /// Derives the handshake token: a SHA-512 hash over a fixed prefix followed by the mandant,
        /// customer and reseller ids as strings, encoded with Encoding.Default. Auth and
        /// ReceiveSocketAnswer succeed only when the peer's value equals this string, so it changes
        /// whenever any of the three ids changes.
        /// </summary>
        private string CreateToken()
        {
            using (SHA512 hmac = new SHA512Managed())
            {
                try
                {
                    var token = hmac.ComputeHash(System.Text.Encoding.Default.GetBytes("<TOKEN_SALT>" + GlobalData.MandantId.ToString() + GlobalData.CustomerId.ToString() + GlobalData.ResellerId.ToString()));

                    // BitConverter writes bytes as pairs like 0A-FF; removing the dashes gives
                    // 0AFF, so the 64-byte hash becomes 128 uppercase hex characters.
                    return BitConverter.ToString(token).Replace("-", "");
                }
                catch (Exception)
                {

                }
                return "";
            }
        }
    }
}
