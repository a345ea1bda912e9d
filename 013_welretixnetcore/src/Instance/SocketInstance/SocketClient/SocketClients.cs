using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.Data.RemoteObjects.BackGroundModels;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.Instance.SocketInstance.SocketClient.HandshakeVarification;
using welreTix.netcore.WebAPI;
using ErrorEventArgs = welreTix.netcore.Data.RemoteObjects.Signalling.ErrorEventArgs;

namespace welreTix.netcore.Instance.SocketInstance.SocketClient
{
    /// <summary>
    /// The agent's socket link to the gateway of its network (ws://gateway:port), which the connection
    /// mediator falls back to when the backend cannot be reached over REST. Each call is one binary
    /// message: a type byte and the JSON of its data; the gateway answers with the same type byte.
    /// Tasks the gateway hands on (type 4) are raised as GotNewTaskLocal.
    /// </summary>
    public class SocketClients
    {
        private const byte TaskType = 4;
        /// <summary>
        /// Message types from here on are requests the gateway answers.
        /// </summary>
        internal const byte FirstRequestType = 10;
        internal const byte SendDeviceIdType = 10;
        internal const byte InsertNewReportsType = 32;
        private ClientWebSocket _client;
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();
        private readonly ConcurrentDictionary<byte, TaskCompletionSource<byte[]>> _answers = new ConcurrentDictionary<byte, TaskCompletionSource<byte[]>>();

        /// <summary>
        /// Raised with the task's bytes as sender.
        /// </summary>
        public event EventHandler GotNewTaskLocal;
        public event EventHandler<ErrorEventArgs> Disconnected;

        /// <summary>
        /// Set while an Init runs.
        /// </summary>
        public bool PrepareToInit { get; set; }

        /// <summary>
        /// Connects to the first gateway address (GlobalData.AlternativeIps) that answers the
        /// handshake. False when there is none.
        /// </summary>
        public async Task<bool> Init(int port, string reason = null)
        {
            if (PrepareToInit)
                return false;
            PrepareToInit = true;
            GlobalData.logger?.LogDebug("socket client init " + reason);
            foreach (var ip in GlobalData.AlternativeIps ?? new List<string>())
            {
                if (await Connect(ip, port))
                {
                    PrepareToInit = false;
                    return true;
                }
            }
            PrepareToInit = false;
            return false;
        }

        private async Task<bool> Connect(string ip, int port)
        {
            _tokenSource.Cancel();
            _tokenSource = new CancellationTokenSource();
            _client?.Dispose();
            _client = new ClientWebSocket();
            var token = _tokenSource.Token;
            try
            {
                var connectSource = CancellationTokenSource.CreateLinkedTokenSource(token);
                connectSource.CancelAfter(TimeSpan.FromSeconds(30));
                await _client.ConnectAsync(new Uri("ws://" + ip + ":" + port), connectSource.Token);
                var ownIp = GetOwnIp(ip);
                var handshake = AuthHeader.CreateHandshake(ip, ownIp, CommandsType.Standart.ToString(), GlobalData.DeviceId, CreateToken());
                await _client.SendAsync(new ArraySegment<byte>(handshake), WebSocketMessageType.Text, true, connectSource.Token);
                var message = await ReceiveMessage(connectSource.Token);
                var answer = message == null ? null : AuthHeader.GetAnswer(message);
                if (answer == null || answer.AnswerMessage != CreateToken())
                {
                    await _client.CloseAsync(WebSocketCloseStatus.PolicyViolation, "auth", CancellationToken.None);
                    return false;
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger?.LogError("socket client connect " + ip + " ex:" + ex.Message);
                return false;
            }
            _ = Task.Run(() => StartReceive(token));
            return true;
        }

        private async Task StartReceive(CancellationToken token)
        {
            string error = null;
            while (!token.IsCancellationRequested && _client.State == WebSocketState.Open)
            {
                byte[] message;
                try
                {
                    message = await ReceiveMessage(token);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    break;
                }
                if (message == null)
                    break;
                if (message.Length == 0)
                    continue;
                var data = new byte[message.Length - 1];
                Buffer.BlockCopy(message, 1, data, 0, data.Length);
                if (message[0] == TaskType)
                {
                    GotNewTaskLocal?.Invoke(data, EventArgs.Empty);
                }
                else if (_answers.TryRemove(message[0], out var waiter))
                {
                    waiter.TrySetResult(data);
                }
            }
            foreach (var waiter in _answers.Values)
            {
                waiter.TrySetCanceled();
            }
            _answers.Clear();
            if (!token.IsCancellationRequested)
            {
                Disconnected?.Invoke(this, new ErrorEventArgs() { Side = false, Error = error });
            }
        }

        private async Task<byte[]> ReceiveMessage(CancellationToken token)
        {
            var buffer = new ArraySegment<byte>(new byte[8192]);
            using (var ms = new MemoryStream())
            {
                WebSocketReceiveResult result;
                do
                {
                    result = await _client.ReceiveAsync(buffer, token);
                    if (result.MessageType == WebSocketMessageType.Close)
                        return null;
                    ms.Write(buffer.Array, buffer.Offset, result.Count);
                } while (!result.EndOfMessage);
                return ms.ToArray();
            }
        }

        private async Task<T> Request<T>(byte type, object body, CancellationToken token)
        {
            if (_client == null || _client.State != WebSocketState.Open)
                throw new InvalidOperationException("socket client not connected");
            var data = body == null ? new byte[0] : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
            var message = new byte[data.Length + 1];
            message[0] = type;
            Buffer.BlockCopy(data, 0, message, 1, data.Length);
            var waiter = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            _answers[type] = waiter;
            // An answer is awaited at most as long as the mediator's own socket calls allow (1:10).
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
            using (timeout.Token.Register(() => waiter.TrySetCanceled()))
            {
                timeout.CancelAfter(new TimeSpan(0, 1, 10));
                await _client.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Binary, true, timeout.Token);
                var answer = await waiter.Task;
                if (answer.Length == 0)
                    return default;
                return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(answer));
            }
        }

        private static string GetOwnIp(string gatewayIp)
        {
            var prefix = string.Join(".", gatewayIp.Split('.').Take(3));
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(y => y.OperationalStatus == OperationalStatus.Up)
                .SelectMany(y => y.GetIPProperties().UnicastAddresses)
                .Where(y => y.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(y => y.Address.ToString())
                .FirstOrDefault(y => y.StartsWith(prefix)) ?? IPAddress.Loopback.ToString();
        }

        private static string CreateToken()
        {
            using (var sha512 = SHA512.Create())
            {
                return BitConverter.ToString(sha512.ComputeHash(Encoding.UTF8.GetBytes(GlobalData.MandantId.ToString() + GlobalData.CustomerId.ToString() + GlobalData.ResellerId.ToString()))).Replace("-", "");
            }
        }

        /// <summary>
        /// Tells the gateway the id the backend gave this device; no answer is awaited.
        /// </summary>
        internal async Task SendDeviceIdToGateway(Guid deviceId)
        {
            if (_client == null || _client.State != WebSocketState.Open)
                throw new InvalidOperationException("socket client not connected");
            var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(deviceId));
            var message = new byte[data.Length + 1];
            message[0] = SendDeviceIdType;
            Buffer.BlockCopy(data, 0, message, 1, data.Length);
            await _client.SendAsync(new ArraySegment<byte>(message), WebSocketMessageType.Binary, true, _tokenSource.Token);
        }

        internal async Task<DeviceDto> AddDevice(NewDeviceDto newDevice, CancellationToken token)
        {
            return await Request<DeviceDto>(11, newDevice, token);
        }

        internal async Task<string> SendTikets(List<TicketDto> tickets)
        {
            return await Request<string>(12, tickets, _tokenSource.Token);
        }

        internal async Task<bool> AddDeviceEvent(TaskEventCreationModel taskEvent, CancellationToken token)
        {
            return await Request<bool>(13, taskEvent, token);
        }

        internal async Task<WarnLimitsDto> UpdateWarnLimits(WarnLimitsDto warnLimitsDto, CancellationToken token)
        {
            return await Request<WarnLimitsDto>(14, warnLimitsDto, token);
        }

        internal async Task<List<ServiceDto>> UpdateServices(List<ServiceDto> services, CancellationToken token)
        {
            return await Request<List<ServiceDto>>(15, services, token);
        }

        internal async Task<bool> UpdateDeviceWindowsUpdateInfo(DeviceWindowsUpdateInfo info, CancellationToken token)
        {
            return await Request<bool>(16, info, token);
        }

        internal async Task<bool> UpdateDeviceRemoteUser(string currentUser, CancellationToken token)
        {
            return await Request<bool>(17, currentUser, token);
        }

        internal async Task<bool> UpdateDeviceOsVersion(string version, CancellationToken token)
        {
            return await Request<bool>(18, version, token);
        }

        internal async Task<bool> UpdateDevice(DeviceUpdateModel model, CancellationToken token)
        {
            return await Request<bool>(19, model, token);
        }

        internal async Task<bool> UpdateAdapters(List<AdapterDto> adapterDtos, CancellationToken token)
        {
            return await Request<bool>(20, adapterDtos, token);
        }

        internal async Task<bool> SetPowerState(DeviceDtoWithPowerState device, CancellationToken token)
        {
            return await Request<bool>(21, device, token);
        }

        internal async Task<bool> SetDeviceKey(string key, CancellationToken token)
        {
            return await Request<bool>(22, key, token);
        }

        internal async Task<bool> SendSecurityState(SecurityState state, CancellationToken token)
        {
            return await Request<bool>(23, state, token);
        }

        internal async Task<galrinorTicketDto> SendDeviceTicket(CreateDeviceTicketDto ticketDto, CancellationToken token)
        {
            return await Request<galrinorTicketDto>(24, ticketDto, token);
        }

        internal async Task<galrinorTicketDto> SendDeviceIncident(CreateDeviceTicketDto ticketDto, CancellationToken token)
        {
            return await Request<galrinorTicketDto>(25, ticketDto, token);
        }

        internal async Task<bool> InsertIntelUpdateStatus(IntelUpdateStatusDto dto, CancellationTokenSource tokenSource)
        {
            return await Request<bool>(26, dto, tokenSource.Token);
        }

        internal async Task<bool> SavePowerState(DeviceDtoWithPowerState powerState, CancellationToken token)
        {
            return await Request<bool>(27, powerState, token);
        }

        internal async Task<bool> RemoveCred(Guid taskId, Guid deviceId, CancellationToken token)
        {
            return await Request<bool>(28, new object[] { taskId, deviceId }, token);
        }

        internal async Task<bool> InsertWindowsEventLogData(WindowsEventLog log, CancellationToken token)
        {
            return await Request<bool>(29, log, token);
        }

        internal async Task<bool> InsertUsbDataList(List<USBDeviceInfo> info, CancellationToken token)
        {
            return await Request<bool>(30, info, token);
        }

        internal async Task<bool> InsertNewServices(List<ServiceDto> services, CancellationToken token)
        {
            return await Request<bool>(31, services, token);
        }

        internal async Task<bool> InsertNewReports(List<ReportDto> reports, CancellationToken token)
        {
            return await Request<bool>(InsertNewReportsType, reports, token);
        }

        internal async Task<bool> InsertDevicePowerReport(DevicePowerReportDto report, CancellationToken token)
        {
            return await Request<bool>(33, report, token);
        }

        internal async Task<List<WarnLimitsDto>> InsertAvailableWarnlimits(List<WarnLimitsDto> limits, CancellationToken token)
        {
            return await Request<List<WarnLimitsDto>>(34, limits, token);
        }

        internal async Task<IntelvProConfigurationDto> GetIntelvProInitConfig(CancellationToken token)
        {
            return await Request<IntelvProConfigurationDto>(35, null, token);
        }

        internal async Task<IntelvProFeatureConfigurationsDto> GetIntelvProDeviceFeatureConfig(CancellationToken token)
        {
            return await Request<IntelvProFeatureConfigurationsDto>(36, null, token);
        }

        internal async Task<IntelvProDeviceConfigurationInfoDto> GetIntelvProDeviceConfigurationInfo(CancellationToken token)
        {
            return await Request<IntelvProDeviceConfigurationInfoDto>(37, null, token);
        }

        internal async Task<bool> InsertEvoltBackupData(EvoltBackupData backupData, CancellationToken token)
        {
            return await Request<bool>(38, backupData, token);
        }

        internal async Task<bool> ReNewAdapters(List<AdapterDto> adapters)
        {
            return await Request<bool>(39, adapters, _tokenSource.Token);
        }

        internal async Task<bool> InsertOrUpdateAmtStatus(IntelvProDeviceInfoDto amtDto, CancellationToken token)
        {
            return await Request<bool>(40, amtDto, token);
        }

        internal async Task<bool> UpdateDeploymentMapping(DeploymentMappingDto mappingDto, CancellationToken token)
        {
            return await Request<bool>(41, mappingDto, token);
        }

        internal async Task<bool> ActivateAssigmentModelByPosition(Guid orderPositionID, CancellationToken token)
        {
            return await Request<bool>(42, orderPositionID, token);
        }

        internal async Task<List<AdapterDto>> GetAdaptersWithoutReports(CancellationTokenSource tokenSource)
        {
            return await Request<List<AdapterDto>>(43, null, tokenSource.Token);
        }

        internal async Task<List<AdapterDto>> GetAdapters(CancellationToken token)
        {
            return await Request<List<AdapterDto>>(44, null, token);
        }

        internal async Task<string> GetWatcher(CancellationToken token)
        {
            return await Request<string>(45, null, token);
        }

        internal async Task<List<WarnLimitsDto>> GetWarnLimitsForDevice(CancellationToken token)
        {
            return await Request<List<WarnLimitsDto>>(46, null, token);
        }

        internal async Task<List<UsbDeviceDataDto>> GetUsbDevicesToWatch(CancellationToken token)
        {
            return await Request<List<UsbDeviceDataDto>>(47, null, token);
        }

        internal async Task<EventLogDataDto> InsertAvailableEventlog(EventLogDataDto data, CancellationToken token)
        {
            return await Request<EventLogDataDto>(48, data, token);
        }

        internal async Task<bool> InsertAvailableEventlogs(IEnumerable<EventLogDataDto> data, CancellationToken token)
        {
            return await Request<bool>(49, data, token);
        }

        internal async Task<List<ServiceDto>> GetServiceToWatch(CancellationToken token)
        {
            return await Request<List<ServiceDto>>(50, null, token);
        }

        internal async Task<RemoteRoom> GetRoomForBasicDevice(GetRoomForBasicDevice room, CancellationToken token)
        {
            return await Request<RemoteRoom>(51, room, token);
        }

        internal async Task<RemoteRoom> GetRoom(GetRoom room, CancellationToken token)
        {
            return await Request<RemoteRoom>(52, room, token);
        }

        internal async Task<List<DeviceDto>> GetMatchingDevices(DeviceDto device, CancellationToken token)
        {
            return await Request<List<DeviceDto>>(53, device, token);
        }

        internal async Task<List<EventLogDataDto>> GetEventlogDataForDevice(CancellationToken token)
        {
            return await Request<List<EventLogDataDto>>(54, null, token);
        }

        internal async Task<List<DeploymentMappingDto>> GetDeploymentMappings(CancellationToken token)
        {
            return await Request<List<DeploymentMappingDto>>(55, null, token);
        }

        internal async Task<List<TaskEventDto>> GetDeviceEvents(CancellationToken token)
        {
            return await Request<List<TaskEventDto>>(56, null, token);
        }

        internal async Task<AssigmentModel> GetAssignmentModel(string deviceSerial, CancellationToken token)
        {
            return await Request<AssigmentModel>(57, deviceSerial, token);
        }

        internal async Task<UserResponseData> CheckSessionBackGround(Guid taskId, CancellationToken token)
        {
            return await Request<UserResponseData>(58, taskId, token);
        }

        internal async Task<UserResponseData> CheckSessionBackGround(Guid deviceId, Guid refTaskId, CancellationTokenSource tokenSource)
        {
            return await Request<UserResponseData>(59, new object[] { deviceId, refTaskId }, tokenSource.Token);
        }

        internal async Task<bool> ChangeTicketState(ChanceDeviceTicketStateModel changeState, CancellationToken token)
        {
            return await Request<bool>(60, changeState, token);
        }

        internal async Task<bool> BlockIdiom(Guid idiomId, Guid deviceId, bool newState, CancellationToken token)
        {
            return await Request<bool>(61, new object[] { idiomId, deviceId, newState }, token);
        }

        internal async Task<bool> AddNewAdapters(List<AdapterDto> adapters, CancellationToken token)
        {
            return await Request<bool>(62, adapters, token);
        }

        internal async Task<bool> AddNewAdaptersReports(List<AdapterReportDto> reports, CancellationToken token)
        {
            return await Request<bool>(63, reports, token);
        }

        internal async Task<byte[]> GetFile(FileDto file, CancellationTokenSource tokenSource)
        {
            return await Request<byte[]>(64, file, tokenSource.Token);
        }

        internal async Task<bool> UpdateFileWatchData(FileWatchDto renamedFile, CancellationTokenSource tokenSource)
        {
            return await Request<bool>(65, renamedFile, tokenSource.Token);
        }

        internal async Task<List<FileWatchDto>> GetFileWatchData(CancellationTokenSource tokenSource)
        {
            return await Request<List<FileWatchDto>>(66, null, tokenSource.Token);
        }

        internal async Task<UsbWatcherSettingsDeviceDto> GetUsbWatchSettings(CancellationTokenSource tokenSource)
        {
            return await Request<UsbWatcherSettingsDeviceDto>(67, null, tokenSource.Token);
        }

        internal async Task<bool> InsertNetworkInventoryData(NetworkInventoryDto oneInventory, CancellationTokenSource tokenSource)
        {
            return await Request<bool>(68, oneInventory, tokenSource.Token);
        }

        internal async Task<bool> ActivateRandomUser(Guid userId)
        {
            return await Request<bool>(69, userId, _tokenSource.Token);
        }

        internal async Task<bool> RemoveRandomUser(Guid userId)
        {
            return await Request<bool>(70, userId, _tokenSource.Token);
        }

        internal async Task<SpdEmergencyPlanDto> SendTDTalert()
        {
            return await Request<SpdEmergencyPlanDto>(71, null, _tokenSource.Token);
        }

        internal async Task<bool> SendHeartBeat(HeadHeartBeatData headHeartBeatData, CancellationTokenSource tokenSource)
        {
            return await Request<bool>(72, headHeartBeatData, tokenSource.Token);
        }
    }
}
