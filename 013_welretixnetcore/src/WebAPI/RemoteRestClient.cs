using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RestSharp;
using System.Net;
using System.Runtime.CompilerServices;
using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.Data.RemoteObjects.BackGroundModels;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;
using welreTix.netcore.Data.Vault;
using welreTix.netcore.Enum;

namespace welreTix.netcore.WebAPI
{
    /// <summary>
    /// Client for the remote-session calls of the agent service (rooms, session checks, idioms,
    /// credentials, files, the speed test). It uses the device token of HardwareRestClient, and
    /// its base address, by GlobalData.CurrentEnviroment, is also handed to the remote helpers and
    /// the update hub. Calls HardwareRestClient already makes are passed on to it.
    /// </summary>
    public class RemoteRestClient
    {
        const string BaseUrlLocal = "https://linux-agentservices.local.example/";
        const string BaseUrlPreView = "https://agentservice-preview.example/";
        const string BaseUrlProductiv = "https://agentservice.example/";
        const string BaseUrlTest = "http://localhost:23462/";

        RestClientWithToken _client;
        private readonly ILogger<object> _logger;

        public RemoteRestClient(ILogger<object> logger)
        {
            _logger = logger;
            InitRestClient();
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

        internal Uri GetSource()
        {
            return _client.Options.BaseUrl;
        }

        internal string GetRestClientUrl()
        {
            return _client.Options.BaseUrl.ToString();
        }

        /// <summary>
        /// The device token (HardwareRestClient.CurrentToken), renewed when none is held or it
        /// has expired; null when the login fails.
        /// </summary>
        internal async Task<string> GetToken()
        {
            var token = HardwareRestClient.CurrentToken;
            if (token == null || DateTime.Compare(DateTime.UtcNow, token.Expiration) > 0)
            {
                token = await GlobalData.hardwareRestClient.GetAuthToken();
                if (token == null)
                {
                    return null;
                }
                HardwareRestClient.CurrentToken = token;
            }
            return token.Token;
        }

        /// <summary>
        /// Sends the request with the device token; null when no token could be had or the
        /// transport failed. A 404 while the gateway is activated throws, so the callers fall back
        /// to the gateway socket.
        /// </summary>
        private async Task<RestResponse> Send(RestRequest request, RestClientWithToken client = null, [CallerMemberName] string callerName = "")
        {
            var token = await GetToken();
            if (token == null)
            {
                return null;
            }
            request.AddHeader("Authorization", "Bearer " + token);
            RestResponse response;
            try
            {
                response = await (client ?? _client).ExecuteAsync(request);
            }
            catch (Exception e)
            {
                _logger.LogError(callerName + " Error: " + e.Message);
                return null;
            }
            if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
            {
                throw new Exception();
            }
            if (!response.IsSuccessful)
            {
                _logger.LogError(callerName + " StatusCode: " + response.StatusCode);
            }
            return response;
        }

        /// <summary>
        /// The body of a 200 answer; default for every other answer.
        /// </summary>
        private T Read<T>(RestResponse response, [CallerMemberName] string callerName = "")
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

        #region rooms and sessions

        public async Task<RemoteRoom> GetRoom(Guid deviceId, Guid ticketId, bool isReboot, RemoteEnums.SessionsEnum? enums = null)
        {
            return await GlobalData.hardwareRestClient.GetRoom(deviceId, ticketId, isReboot, enums);
        }

        /// <summary>
        /// The room asked of the backend at url (an external server) instead of this client's.
        /// </summary>
        public async Task<RemoteRoom> GetRoomTo(Guid deviceId, Guid ticketId, string url, bool isReboot, RemoteEnums.SessionsEnum? enums = null)
        {
            return await RequestRoom("api/remote/GetRoom", deviceId, ticketId, isReboot, enums, new RestClientWithToken(url, 40));
        }

        /// <summary>
        /// A room for a basic device the gateway serves (deviceId is the basic device).
        /// </summary>
        public async Task<RemoteRoom> GetRoomForBasicDevice(Guid deviceId, Guid ticketId, bool isReboot, RemoteEnums.SessionsEnum? enums = null)
        {
            return await RequestRoom("api/remote/GetRoomForBasicDevice", deviceId, ticketId, isReboot, enums);
        }

        private async Task<RemoteRoom> RequestRoom(string route, Guid deviceId, Guid ticketId, bool isReboot, RemoteEnums.SessionsEnum? enums, RestClientWithToken client = null, [CallerMemberName] string callerName = "")
        {
            var request = new RestRequest(route, Method.Post);
            // As in HardwareRestClient.GetRoom, a missing session means NtAdmin.
            request.AddJsonBody(JsonConvert.SerializeObject(new GetRoom() { DeviceId = deviceId, IsReboot = isReboot, TicketId = ticketId, Session = enums == null ? RemoteEnums.SessionsEnum.NtAdmin : enums.Value }));
            request.RequestFormat = DataFormat.Json;
            return Read<RemoteRoom>(await Send(request, client, callerName), callerName);
        }

        /// <summary>
        /// The answer of the user to a background session of taskId on deviceId; an empty answer
        /// (204) is an empty object, a failure null.
        /// </summary>
        public async Task<UserResponseData> CheckSessionBackGround(Guid deviceId, Guid taskId)
        {
            var response = await Send(new RestRequest($"api/remote/CheckSessionForDevice?deviceId={deviceId}&taskId={taskId}", Method.Get));
            if (response != null && response.StatusCode == HttpStatusCode.NoContent)
            {
                return new UserResponseData();
            }
            return Read<UserResponseData>(response);
        }

        /// <summary>
        /// Blocks or frees an idiom of a device; null when the backend was not reached.
        /// </summary>
        public async Task<bool?> BlockIdiom(Guid idiomId, Guid deviceId, bool newState)
        {
            var response = await Send(new RestRequest($"api/remote/BlockIdiom?idiomId={idiomId}&deviceId={deviceId}&state={newState}", Method.Post));
            if (response == null)
            {
                return null;
            }
            return response.IsSuccessful;
        }

        /// <summary>
        /// Removes the credentials handed out for the session taskId; null when the backend was not
        /// reached.
        /// </summary>
        public async Task<bool?> RemoveCred(Guid deviceId, Guid taskId)
        {
            var response = await Send(new RestRequest($"api/remote/RemoveCred?deviceId={deviceId}&taskId={taskId}", Method.Delete));
            if (response == null)
            {
                return null;
            }
            return response.IsSuccessful;
        }

        internal async Task<bool> SetDeviceKey()
        {
            return await GlobalData.hardwareRestClient.SetDeviceKey();
        }

        #endregion

        #region devices, credentials and files

        public async Task<List<string>> GetAdaptersIp(Guid deviceId)
        {
            return Read<List<string>>(await Send(new RestRequest($"api/remote/GetAdaptersIp?deviceId={deviceId}", Method.Get)));
        }

        /// <summary>
        /// The credentials of userId for deviceId, served through the gateway gatewayId; null when
        /// there are none.
        /// </summary>
        public CredentialsDto GetCredentialForDevice(Guid userId, Guid gatewayId, Guid deviceId, ArtOfProgrammingType type)
        {
            var request = new RestRequest($"api/remote/GetCredentialForDevice?userId={userId}&gatewayId={gatewayId}&deviceId={deviceId}&art={type}", Method.Get);
            return Read<CredentialsDto>(Send(request).GetAwaiter().GetResult());
        }

        internal async Task<BaseRemoteModel> GetWithQueryAsync(string basicDeviveID, string userID, string artType)
        {
            return await GlobalData.hardwareRestClient.GetWithQueryAsync(basicDeviveID, userID, artType);
        }

        /// <summary>
        /// The bytes of a file (e.g. an agent package) the backend holds; null when it was not
        /// served.
        /// </summary>
        public async Task<byte[]> GetFile(FileDto file)
        {
            var request = new RestRequest("api/remote/GetFile", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(file));
            var response = await Send(request);
            if (response == null || response.StatusCode != HttpStatusCode.OK)
            {
                return null;
            }
            return response.RawBytes;
        }

        /// <summary>
        /// True when both the upload and the download test pass.
        /// </summary>
        public async Task<bool> UploadDownloadTest()
        {
            return await GlobalData.hardwareRestClient.UploadTest() && await GlobalData.hardwareRestClient.DownloadTest();
        }

        #endregion
    }
}
