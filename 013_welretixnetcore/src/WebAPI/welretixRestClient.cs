using melraLor.timetracker.Controller;
using melraLor.timetracker.Data;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RestSharp;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using welreTix.netcore.Controller;
using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects.WebSocketsModel;
using welreTix.netcore.Enum;
using welreTix.timetracking.Lib.Data;

namespace welreTix.netcore.WebAPI
{
    /// <summary>
    /// Client for the ticket and event backend (tickets, incidents, comments, attachments, device
    /// events, action buttons, attendance). The device signs in with the force login and the
    /// session token of the TokenResponse is sent as bearer. The base address comes from
    /// GlobalData.CurrentEnviroment when the client is built.
    /// </summary>
    public class welretixRestClient
    {
        const string BaseUrlLocal = "https://local.service.example/";
        const string BaseUrlPreView = "https://preview.service.example/";
        const string BaseUrlProductiv = "https://service.example/";
        const string BaseUrlTest = "http://localhost:23462/";
        const string UserAgent = "welretix.netcore Agent";

        /// <summary>
        /// Shared by all instances; a 401 drops it so the next call signs in again.
        /// </summary>
        private static TokenResponse CurrentToken;

        RestClientWithToken _client;
        private readonly ILogger<object> _logger;

        static welretixRestClient _instance;
        /// <summary>
        /// The client created last (the agent creates one at start).
        /// </summary>
        public static welretixRestClient Instance
        {
            get { return _instance; }
        }

        public welretixRestClient(ILogger<object> logger)
        {
            _logger = logger;
            InitRestClient();
            _instance = this;
        }

        public bool InitRestClient()
        {
            switch (GlobalData.CurrentEnviroment)
            {
                case EnviromentState.Local: _client = new RestClientWithToken(BaseUrlLocal, 40); break;
                case EnviromentState.Preview: _client = new RestClientWithToken(BaseUrlPreView, 40); break;
                case EnviromentState.Productiv: _client = new RestClientWithToken(BaseUrlProductiv, 40); break;
                default: _client = new RestClientWithToken(BaseUrlTest, 40); break;
            }
            return _client != null;
        }

        /// <summary>
        /// Force login of the device. AuthHash binds it to the board and CPU serials (Windows only,
        /// as in HardwareRestClient.GetAuthToken); DoubleCheckAuthHash covers device id and user
        /// agent. Null on any failure; a 404 while the gateway is activated throws.
        /// </summary>
        public async Task<TokenResponse> GetAuthToken()
        {
            var request = new RestRequest("api/auth/deviceforceAsync", Method.Post);
            var postBody = new CheckDeviceLoginChallenge();
            if (GlobalData.CurrentOS == OSType.Windows)
            {
                postBody.AuthHash = SecurityController.GetSha512CompareString(GlobalData.DeviceId, SecurityController.GetMotherBoardSerialNumber(), SecurityController.GetCPUSerialNumber());
            }
            postBody.DoubleCheckAuthHash = SecurityController.GetSha512CompareString(GlobalData.DeviceId, UserAgent);
            postBody.DeviceID = GlobalData.DeviceId;
            postBody.CurrentLoggedInDeviceUser = UserAgent;
            postBody.MandantId = GlobalData.MandantId ?? Guid.Empty;
            postBody.ResellerId = GlobalData.ResellerId;
            postBody.CustomerId = GlobalData.CustomerId ?? Guid.Empty;
            request.AddJsonBody(JsonConvert.SerializeObject(postBody));

            RestResponse response;
            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception e)
            {
                _logger.LogError("welretix GetAuthToken: " + e.Message);
                return null;
            }

            if (response.StatusCode == HttpStatusCode.OK)
            {
                try
                {
                    return JsonConvert.DeserializeObject<TokenResponse>(response.Content);
                }
                catch (Exception e)
                {
                    _logger.LogError("welretix GetAuthToken: " + e.Message);
                    return null;
                }
            }
            if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
            {
                throw new Exception();
            }
            _logger.LogWarning("welretix GetAuthToken - HttpStatusCode: " + response.StatusCode);
            return null;
        }

        /// <summary>
        /// A new token is fetched only when none is held or the held one has expired.
        /// </summary>
        private async Task<bool> CheckToken()
        {
            if (CurrentToken != null && CurrentToken.Session != null && DateTime.Compare(DateTime.UtcNow, CurrentToken.Expiration) <= 0)
            {
                return true;
            }
            var token = await GetAuthToken();
            if (token == null)
            {
                return false;
            }
            CurrentToken = token;
            return true;
        }

        /// <summary>
        /// Sends the request with the session token; null when no token could be had or the
        /// transport failed. A 404 while the gateway is activated throws, so the callers fall back
        /// to the gateway socket.
        /// </summary>
        private async Task<RestResponse> Send(RestRequest request, RestClientWithToken client = null, CancellationToken ct = default, [CallerMemberName] string callerName = "")
        {
            if (!await CheckToken())
            {
                return null;
            }
            request.AddHeader("Authorization", "Bearer " + CurrentToken.Session.Token);
            RestResponse response;
            try
            {
                response = ct == default ? await (client ?? _client).ExecuteAsync(request) : await (client ?? _client).ExecuteAsync(request, ct);
            }
            catch (Exception e)
            {
                _logger.LogError(callerName + " Execute: " + e.Message);
                return null;
            }
            if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
            {
                throw new Exception();
            }
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                CurrentToken = null;
            }
            if (!response.IsSuccessful)
            {
                _logger.LogWarning(callerName + " - HttpStatusCode: " + response.StatusCode);
            }
            return response;
        }

        private async Task<T> Post<T>(string route, object body, RestClientWithToken client = null, CancellationToken ct = default, [CallerMemberName] string callerName = "")
        {
            var request = new RestRequest(route, Method.Post);
            if (body != null)
            {
                request.AddJsonBody(JsonConvert.SerializeObject(body));
            }
            return Read<T>(await Send(request, client, ct, callerName), callerName);
        }

        private async Task<T> Get<T>(string route, [CallerMemberName] string callerName = "")
        {
            return Read<T>(await Send(new RestRequest(route, Method.Get), callerName: callerName), callerName);
        }

        /// <summary>
        /// The body of a 200 answer; default for every other answer.
        /// </summary>
        private T Read<T>(RestResponse response, string callerName)
        {
            if (response == null || response.StatusCode != HttpStatusCode.OK || string.IsNullOrEmpty(response.Content))
            {
                return default;
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(response.Content);
            }
            catch (Exception e)
            {
                _logger.LogError(callerName + " Deserialize: " + e.Message);
                return default;
            }
        }

        private static bool Done(RestResponse response)
        {
            return response != null && response.IsSuccessful;
        }

        #region tickets and comments

        public async Task<galrinorTicketDto> SendDeviceTicket(CreateDeviceTicketDto ticketDto)
        {
            return await Post<galrinorTicketDto>("api/Ticket/device", ticketDto);
        }

        /// <summary>
        /// An incident is a device ticket built from its subject, text and notification type for
        /// this device, its reseller, customer and group.
        /// </summary>
        public async Task<galrinorTicketDto> SendDeviceIncident(string name, string description, TicketCustomNotificationType notificationType, string notificationTypeAddition, string warningType, int priority = 0, int impact = 0)
        {
            var ticketDto = new CreateDeviceTicketDto()
            {
                Name = name,
                Description = description,
                NotificationType = notificationType,
                NotificationTypeAddition = notificationTypeAddition,
                WarningType = warningType,
                Priority = priority,
                Impact = impact,
                HardwareId = GlobalData.DeviceId,
                ResellerId = GlobalData.ResellerId,
                CustomerId = GlobalData.CustomerId ?? Guid.Empty,
                CustomerGroupId = GlobalData.GroupId ?? Guid.Empty,
            };
            return await Post<galrinorTicketDto>("api/Ticket/deviceIncident", ticketDto);
        }

        /// <summary>
        /// One ticket comes back for every ticket the server took.
        /// </summary>
        public async Task<List<galrinorTicketDto>> SendTickets(List<CreateDeviceTicketDto> tickets, Guid deviceId)
        {
            return await Post<List<galrinorTicketDto>>($"api/Ticket/devicetickets?deviceId={deviceId}", tickets);
        }

        /// <summary>
        /// Sends incidents collected by the limits (synchronously, from the socket thread).
        /// </summary>
        public bool AddTickets(List<TicketDto> tickets)
        {
            var request = new RestRequest($"api/Ticket/addDeviceIncidents?deviceId={GlobalData.DeviceId}", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(tickets));
            try
            {
                return Done(Send(request).GetAwaiter().GetResult());
            }
            catch (Exception e)
            {
                _logger.LogError("AddTickets: " + e.Message);
                return false;
            }
        }

        public async Task<bool> ChangeTicketState(ChanceDeviceTicketStateModel changeState, CancellationToken ct = default)
        {
            var request = new RestRequest("api/Ticket/chanceTicketState", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(changeState));
            return Done(await Send(request, ct: ct));
        }

        public async Task<CommentDto> SendDeviceComment(CreateCommentDto commentDto)
        {
            return await Post<CommentDto>("api/Comment/sendDevice", commentDto);
        }

        public async Task<PartialUploadInfoModel> InitAttachmentUpload(UploadAttachmentModel uploadModel)
        {
            return await Post<PartialUploadInfoModel>("api/Attachment/clientInitUpload", uploadModel);
        }

        public async Task<PartialUploadInfoModel> UploadAttachmentPartial(PartialAttachmentPackageModel uploadModel)
        {
            return await Post<PartialUploadInfoModel>("api/Attachment/clientpartialUpload", uploadModel);
        }

        public async Task<CompanyShortInfoDto> GetDeviceCompany()
        {
            return await Get<CompanyShortInfoDto>($"api/Ticket/getDeviceCompany?deviceId={GlobalData.DeviceId}");
        }

        #endregion

        #region device events

        /// <summary>
        /// The events of this device since lastlookup.
        /// </summary>
        public async Task<List<TaskEventDto>> GetDeviceEvents(DateTimeOffset lastlookup)
        {
            var dtrm = new DeviceTaskEventRequestModel() { DeviceId = GlobalData.DeviceId, LastLookup = lastlookup };
            return await Post<List<TaskEventDto>>("api/TaskEvent/getLastDeviceEventList", dtrm);
        }

        public async Task<bool> AddDeviceEvent(TaskEventCreationModel creationModel)
        {
            var request = new RestRequest("api/TaskEvent/addDeviceEvent", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(creationModel));
            return Done(await Send(request));
        }

        /// <summary>
        /// The same event call, made to the backend at url.
        /// </summary>
        public async Task<bool> AddDeviceExern(TaskEventCreationModel creationModel, string url)
        {
            var request = new RestRequest("api/TaskEvent/addDeviceEvent", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(creationModel));
            return Done(await Send(request, new RestClientWithToken(url, 40)));
        }

        /// <summary>
        /// The open events of the devices a gateway serves over its sockets.
        /// </summary>
        public async Task<List<TaskEventDto>> GetTasks(List<DeviceCommunicationModel> deviceCommunicationModels)
        {
            return await Post<List<TaskEventDto>>("api/TaskEvent/getDeviceEventListsByGateway", deviceCommunicationModels);
        }

        #endregion

        #region action buttons and emergency

        public async Task<bool> CheckDeviceEmergencySettings()
        {
            return await Get<bool>($"api/Emergency/checkDeviceEmergencySettings?deviceId={GlobalData.DeviceId}");
        }

        /// <summary>
        /// Raises (isFalseAlarm false) or calls off (true) the emergency of this device, for its
        /// group when one is given.
        /// </summary>
        public async Task<bool> TriggerDeviceEmergencySettings(bool isFalseAlarm, string groupId)
        {
            var request = new RestRequest($"api/Emergency/triggerDeviceEmergencySettings?deviceId={GlobalData.DeviceId}&isFalseAlarm={isFalseAlarm}&groupId={groupId}", Method.Post);
            return Done(await Send(request));
        }

        public async Task<List<DeviceActionButtonDto>> GetRelevantDeviceFilteredActionButtons()
        {
            return await Get<List<DeviceActionButtonDto>>($"api/ActionButton/getRelevantDeviceFilteredActionButtons?deviceId={GlobalData.DeviceId}");
        }

        #endregion

        #region attendance (time tracking readers of a gateway)

        /// <summary>
        /// The location mappings of the given readers.
        /// </summary>
        public async Task<List<AttendanceLocationReferenceMappingDto>> GetReaderReferenceMappings(List<Guid> readerIds)
        {
            return await Post<List<AttendanceLocationReferenceMappingDto>>("api/Attendance/getReaderReferenceMappings", readerIds);
        }

        /// <summary>
        /// A first sighting of a tag at a reader: the server books it and answers whether it was
        /// an entry or an exit; null when the tag is not known (or the call failed).
        /// </summary>
        public AutomaticAttendanceTrackingModelResult GetAttendance(AutomaticAttendanceTrackingModel model, IReaderInterface reader)
        {
            var route = $"api/Attendance/getAttendance?deviceId={reader.ReaderData.DeviceId}&locationId={reader.ReaderMapping.LocationID}";
            return Post<AutomaticAttendanceTrackingModelResult>(route, model).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The bookings the gateway collected; the server answers with its entry/exit decision for
        /// each, null when the upload failed.
        /// </summary>
        public List<AutomaticAttendanceTrackingModelResult> WriteAttendanceListInDatabaseByGateway(List<ChachedAutomaticAttendanceTrackingModel> attendances)
        {
            return Post<List<AutomaticAttendanceTrackingModelResult>>($"api/Attendance/writeAttendanceListInDatabaseByGateway?gatewayId={GlobalData.DeviceId}", attendances).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Bookings made while offline, with their entry/exit; null when the upload failed.
        /// </summary>
        public List<AutomaticAttendanceTrackingModelResult> WriteCacheInDatabase(List<ChachedAutomaticAttendanceTrackingModel> attendances)
        {
            return Post<List<AutomaticAttendanceTrackingModelResult>>($"api/Attendance/writeCacheInDatabase?gatewayId={GlobalData.DeviceId}", attendances).GetAwaiter().GetResult();
        }

        #endregion
    }
}
