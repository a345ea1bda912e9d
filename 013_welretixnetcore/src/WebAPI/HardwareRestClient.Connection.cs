/*
 * Wraps the backend REST endpoints a device or gateway uses: it fetches deployment mappings, USB
 * devices and services to watch, gateway configurations, folder credentials and watcher settings,
 * and it posts OS versions, heartbeats and error logs. The calls that fetch or post device data
 * first await CheckToken. CheckToken keeps CurrentToken until its Expiration has passed and
 * otherwise logs in through GetAuthToken, and the token is then sent as a Bearer header on the
 * shared _client. InitRestClient must have set _client before any request runs. Most failures are
 * logged and turned into null or false, but several endpoints throw when the server answers
 * NotFound while GlobalData.IsGateway is true.
 */
using Newtonsoft.Json;
using welreTix.netcore.WebAPI;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using welreTix.netcore.Data;
using RestSharp;
using Microsoft.Extensions.Logging;
using System.Security.Principal;
using System.Runtime.CompilerServices;
using System.Net;
using welreTix.netcore.Data.Dto.Gateway;
using welreTix.netcore.DeviceInfo;
using welreTix.netcore.Controller;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using EOS = welreTix.netcore.Enum.OSType;

namespace welreTix.netcore.WebAPI
{
    public partial class HardwareRestClient
    {
        #region default


        /// <summary>
        /// Sends the given IDs plus this device's own ID as one JSON array to the gateway mapping
        /// endpoint. The result is the parsed list on OK and an empty list on NoContent. It is null
        /// after a failed login, a transport exception, an unparsable body or any other status, so
        /// callers can tell "no mappings" from an error.
        /// </summary>
        public async Task<List<DeploymentMappingDto>> GetDeploymentForGatewayOffline(List<Guid> id)
        {
            // The ID is appended to the caller's own list, so that list holds it afterwards.
            // Passing the same list again adds GlobalData.DeviceId a second time.
            id.Add(GlobalData.DeviceId);
            if (await CheckToken())
            {

                RestResponse response = null;
                var request = new RestRequest($"api/gateway/GetDeploymentMappingsOffline", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(id));
                // Dereferencing CurrentToken is valid here because CheckToken returns true only
                // when a token is held and unexpired, or after it has just stored a fresh one.
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("GetDeploymentForGatewayOffline Error:" + e.Message);
                    return null;
                }
                // response cannot be null at this point, because the exception path above has
                // already returned.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        // A body that is not a JSON array of mappings throws inside this try, and
                        // the method returns null instead of passing the exception up.
                        var Json = JsonConvert.DeserializeObject<List<DeploymentMappingDto>>(response.Content);
                        return Json;
                    }
                    catch (Exception e)
                    {
                        _logger.LogError("GetDeploymentForGatewayOffline Error:" + e.Message);
                        return null;
                    }
                }
                else if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    return new List<DeploymentMappingDto>();
                }
                else
                {
                    _logger.LogError("GetDeploymentForGatewayOffline code:" + response.StatusCode.ToString());
                    return null;
                }
            }
            return null;

        }
        /// <summary>
        /// Asks for the mappings of deviceId, and passes this device as subDeviceId in the query
        /// string. Unlike the gateway variant above, NoContent is not mapped to an empty list here,
        /// so it yields null like any other non-OK status.
        /// </summary>
        internal async Task<List<DeploymentMappingDto>> GetDeploymentMappingsOffline(Guid deviceId)
        {
            if (await CheckToken())
            {

                RestResponse response = null;
                var request = new RestRequest($"api/device/GetDeploymentMappingsOffline?deviceId={deviceId.ToString()}&subDeviceId={GlobalData.DeviceId.ToString()}", Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("GetDeploymentMappings Error:" + e.Message);
                    return null;
                }
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        var Json = JsonConvert.DeserializeObject<List<DeploymentMappingDto>>(response.Content);
                        return Json;
                    }
                    catch (Exception e)
                    {
                        _logger.LogError("GetDeploymentMappings Error:" + e.Message);
                        return null;
                    }
                }
                else if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway == true)
                {
                    // Reached only for NotFound while GlobalData.IsGateway is true. A gateway
                    // therefore sees this case as an exception it must catch, while a non-gateway
                    // device gets null.
                    throw new Exception();
                }
                else
                {
                    return null;
                }
            }
            return null;

        }


        /// <summary>
        /// Posts a DeviceDto that carries only the device ID and the OS version string. The result
        /// is true only on OK, and false on a failed login, a transport exception or any other
        /// status. The one exception is NotFound on a gateway, which throws.
        /// </summary>
        public async Task<bool> UpdateDeviceOsVersionOffline(string version, Guid deviceId)
        {
            if (await CheckToken())
            {
                RestResponse response = null;
                var request = new RestRequest($"api/device/UpdateDeviceOsVersionOffline", Method.Post);
                // The DTO is serialized to a JSON string with Newtonsoft before RestSharp gets it,
                // so its property names follow Newtonsoft's rules.
                request.AddJsonBody(JsonConvert.SerializeObject(new DeviceDto() { DeviceId = deviceId, OsVersion = version }));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;
                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("UpdateDeviceOsVersion Error:" + e.Message);
                    return false;
                }
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway == true)
                {
                    throw new Exception();
                }
                else
                {
                    return false;
                }
            }
            return false;

        }

        /// <summary>
        /// Returns the USB devices to watch for deviceId, with this device sent as SubDeviceId in
        /// the query. null covers every failure, and NotFound on a gateway throws.
        /// </summary>
        public async Task<List<UsbDeviceDataDto>> GetUsbDevicesToWatchOffline(Guid deviceId)
        {
            if (await CheckToken())
            {

                RestResponse response = null;
                var request = new RestRequest($"api/device/GetUsbDevicesToWatchOffline?deviceId={deviceId.ToString()}&SubDeviceId={GlobalData.DeviceId.ToString()}", Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("GetUsbDevicesToWatch Error:" + e.Message);
                    return null;
                }
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        // A parse error is logged and gives null, the same result as a transport
                        // failure, so callers cannot tell the two apart.
                        var Json = JsonConvert.DeserializeObject<List<UsbDeviceDataDto>>(response.Content);
                        return Json;
                    }
                    catch (Exception e)
                    {
                        _logger.LogError("GetUsbDevicesToWatch Error:" + e.Message);
                        return null;
                    }
                }
                else if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway == true)
                {
                    throw new Exception();
                }
                else
                {
                    return null;
                }
            }
            return null;

        }

        /// <summary>
        /// Fetches the list of services to watch without any device parameter, so the backend must
        /// identify the caller from the Bearer token alone. OK gives the parsed list, NoContent
        /// gives an empty list, and everything else gives null with the status logged.
        /// </summary>
        public async Task<List<ServiceRequest>> GetDevicesServicesToWatch()
        {

            if (await CheckToken())
            {
                var request = new RestRequest($"api/report/GetDevicesServicesToWatch", Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                RestResponse response;
                try
                {
                    // The request runs synchronously with Execute, so after the CheckToken await
                    // the calling thread blocks until the response arrives.
                    response = _client.Execute(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("GetDevicesServicesToWatch Error:" + e.Message);
                    return null;
                }
                // Both IsSuccessful and OK must hold here. A NoContent answer falls through to the
                // next branch and becomes an empty list rather than a parse attempt.
                if (response.IsSuccessful && response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        var Json = JsonConvert.DeserializeObject<List<ServiceRequest>>(response.Content);
                        return Json;
                    }
                    catch (Exception e)
                    {
                        _logger.LogError("GetDevicesServicesToWatch Error:" + e.Message);
                        return null;
                    }
                }
                else if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    return new List<ServiceRequest>();
                }
                else
                {
                    _logger.LogError("GetDevicesServicesToWatch response:" + response.StatusCode.ToString());
                    return null;
                }
            }
            return null;

        }

        /// <summary>
        /// Runs with no token check and no Authorization header, and makes a blocking call. On OK
        /// the raw response body is returned unchanged as the address string, and any other status
        /// returns null. There is no try block, so anything Execute throws reaches the caller.
        /// </summary>
        public string GetPublicIPAddress()
        {

            RestRequest request;
            request = new RestRequest($"api/Remote/GetIpAddressDevice", Method.Get);
            var response = _client.Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Content;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Posts a batch of heartbeat reports. Only Accepted (202) counts as success, so even a 200
        /// OK answer returns false and is logged at information level. A transport exception is
        /// logged as an error and also gives false.
        /// </summary>
        internal async Task<bool> SetHeartbeatDataByBasicDevices(List<NewPowerReport> heartbeat)
        {
            
            if (await CheckToken())
            {

                var request = new RestRequest($"api/availability/SetHeartbeatDataByBasicDevices", Method.Post);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                // The list is serialized to a JSON string first. An empty list is still sent as an
                // empty array rather than being skipped.
                request.AddJsonBody(JsonConvert.SerializeObject(heartbeat));
                request.RequestFormat = DataFormat.Json;
                try
                {
                    var response = await _client.ExecuteAsync(request);
                    if (response.StatusCode == HttpStatusCode.Accepted)
                    {
                        return true;
                    }
                    else
                    {
                        _logger.LogInformation("SetHeartbeatDataByBasicDevices StatusCode:" + response.StatusCode.ToString());
                        return false;
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError("SetHeartbeatDataByBasicDevices Error:" + e.Message);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Posts the collected error logs. Success again means Accepted only. Every other status,
        /// an exception or a failed login returns false, so the caller keeps the decision about
        /// whether to resend.
        /// </summary>
        internal async Task<bool> SendDeviceErrorLogs(List<DeviceErrorLogDto> errorLogs)
        {
            if (await CheckToken())
            {
                var request = new RestRequest($"api/logging/InsertDeviceErrorLogs", Method.Post);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddJsonBody(JsonConvert.SerializeObject(errorLogs));
                request.RequestFormat = DataFormat.Json;
                try
                {
                    var response = await _client.ExecuteAsync(request);
                    if (response.StatusCode == HttpStatusCode.Accepted)
                    {
                        return true;
                    }
                    else
                    {
                        _logger.LogInformation("SendDeviceErrorLogs StatusCode:" + response.StatusCode.ToString());
                        return false;
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError("SendDeviceErrorLogs Error:" + e.Message);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the token first and returns null at once if login fails, before any request is
        /// built. The DTO object is handed to AddJsonBody unserialized, so RestSharp's own
        /// serializer writes the body, unlike the other posts, which pass a Newtonsoft string.
        /// </summary>
        internal async Task<List<GatewayConfiguration>?> GetGatewayConfigurationsAsync(GetGatewayConfigurationsRequestDto requestDto)
        {
            if (!await CheckToken())
            {
                return null;
            }

            var request = new RestRequest($"api/device/GetGatewayConfigurations", Method.Post);
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
            request.AddJsonBody(requestDto);
            try
            {
                var response = await _client.ExecuteAsync(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // A body that does not parse throws here and is caught below, so it also ends
                    // in null, but with the exception logged as an error.
                    return JsonConvert.DeserializeObject<List<GatewayConfiguration>>(response.Content);
                }
                else
                {
                    // The status code goes into a structured logging placeholder rather than being
                    // concatenated into the message text.
                    _logger.LogInformation("GetGatewayConfigurationsAsync returned status code {StatusCode}", response.StatusCode);
                    return null;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An error occurred while calling GetGatewayConfigurationsAsync.");
                return null;
            }
        }

        /// <summary>
        /// Posts the given DTO and returns the DTO that the server sends back on OK, which carries
        /// the folder credentials. Any other status is logged and returns null, as do a transport
        /// or parse exception and a failed login.
        /// </summary>
        internal async Task<DeviceGatewayFolderCredentialsDto> GetGatewayFolderCredentialsForDevice(DeviceGatewayFolderCredentialsDto _dto)
        {
            if (await CheckToken())
            {
                var request = new RestRequest($"api/device/GetCredentialsForGatewayFolder", Method.Post);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddJsonBody(JsonConvert.SerializeObject(_dto));
                request.RequestFormat = DataFormat.Json;
                try
                {
                    var response = await _client.ExecuteAsync(request);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var credentials = JsonConvert.DeserializeObject<DeviceGatewayFolderCredentialsDto>(response.Content);
                        return credentials;
                    }
                    else
                    {
                        _logger.LogInformation("GetGatewayFolderCredentialsForDevice StatusCode:" + response.StatusCode.ToString());
                        return null;
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError("GetGatewayFolderCredentialsForDevice Error:" + e.Message);
                    return null;
                }
            }
            return null;
        }

        public async Task<byte[]> Check(byte[] message)
        {

            if (await CheckToken())
            {
                var request = new RestRequest($"api/device/GetAnswerPackage4Devíce", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(message));
                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody(JsonConvert.SerializeObject(message));

                try
                {
                    var response = await _client.ExecuteAsync(request);
                    _logger.LogDebug("AddDevice StatusCode > " + response.StatusCode.ToString());
                    HttpStatusCode asd = response.StatusCode;
                    return null;
                }
                catch (Exception e)
                {
                    _logger.LogError("AddDevice Error:" + e.Message);
                    return null;
                }
            }
            return null;
        }



        /// <summary>
        /// Chooses the base URL from GlobalData.CurrentEnviroment. Any state not listed falls back
        /// to the test URL, the same as Test itself. It returns false only when construction
        /// throws, and that exception is logged. Every method that uses _client depends on this
        /// having run successfully first.
        /// </summary>
        public bool InitRestClient()
        {
            try
            {
                switch (GlobalData.CurrentEnviroment)
                {
                    case EnviromentState.Local: _client = new RestClientWithToken(BaseUrlLocal, 40); break;
                    case EnviromentState.Preview: _client = new RestClientWithToken(BaseUrlPreView, 40); break;
                    case EnviromentState.Productiv: _client = new RestClientWithToken(BaseUrlProductiv, 40); break;
                    case EnviromentState.Test: _client = new RestClientWithToken(BaseUrlTest, 40); break;
                    default: _client = new RestClientWithToken(BaseUrlTest, 40); break;
                }
                if (_client == null)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                _logger.LogError("construct ex: " + e.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Set when a login failure is first logged and cleared by the next successful login.
        /// During a run of failures the error is logged only once, and recovery logs
        /// "GetAuthToken!" once.
        /// </summary>
        public bool TokenExceptionThrown { get; set; } = false;
        /// <summary>
        /// Logs in without reading or writing CurrentToken. It returns the parsed AuthResponse only
        /// on OK and null otherwise; CheckToken, GetToken and GetTokenString are the callers that
        /// store the result.
        /// </summary>
        public async Task<AuthResponse> GetAuthToken()
        {
            AuthResponse myToken = null;

            RestResponse response = null;

            // With GlobalData.AuthTokenFromGateway set, the checkdeviceofflinetoken endpoint gets
            // a CheckDeviceLoginChallenge. Otherwise the devicetoken endpoint gets a
            // DeviceLoginChallenge. Both objects are filled the same way.
            string LoginEndpoint = GlobalData.AuthTokenFromGateway ? "checkdeviceofflinetoken" : "devicetoken";

            try
            {
                var request = new RestRequest($"api/auth/{LoginEndpoint}", Method.Post);
                string loggedUserSid = null;
                // The SID of the current Windows identity goes to the backend as the logged-in
                // device user in both login variants; other systems have no Windows identity and
                // send none.
                if (GlobalData.CurrentOS == EOS.Windows)
                {
                    loggedUserSid = WindowsIdentity.GetCurrent().User.Value;
                }

                if (!GlobalData.AuthTokenFromGateway)
                {
                    var obj = new DeviceLoginChallenge();
                    // AuthHash is set only on Windows; on other systems the challenge is sent with
                    // DeviceID alone.
                    if (GlobalData.CurrentOS == EOS.Windows)
                    {
                        // If the motherboard serial is empty or whitespace, the other serial
                        // number takes its place. The SHA-512 compare string is then built from
                        // the device ID, that serial and the CPU serial, so the backend can check
                        // the login against this hardware.
                        var boardSerial = DeviceInfo_Windows.GetMotherBoardSerialNumber();
                        if (string.IsNullOrWhiteSpace(boardSerial))
                        {
                            boardSerial = DeviceInfo_Windows.GetSerialNumber();
                        }
                        obj.AuthHash = SecurityController.GetSha512CompareString(GlobalData.DeviceId, boardSerial, DeviceInfo_Windows.GetCPUSerialNumber());
                    }
                    obj.DeviceID = GlobalData.DeviceId;
                    obj.CurrentLoggedInDeviceUser = loggedUserSid;

                    request.AddJsonBody(obj);
                }
                else
                {
                    var obj = new CheckDeviceLoginChallenge();
                    if (GlobalData.CurrentOS == EOS.Windows)
                    {
                        // Same hardware hash as in the branch above. Only the challenge type and
                        // the endpoint differ.
                        var boardSerial = DeviceInfo_Windows.GetMotherBoardSerialNumber();
                        if (string.IsNullOrWhiteSpace(boardSerial))
                        {
                            boardSerial = DeviceInfo_Windows.GetSerialNumber();
                        }
                        obj.AuthHash = SecurityController.GetSha512CompareString(GlobalData.DeviceId, boardSerial, DeviceInfo_Windows.GetCPUSerialNumber());
                    }
                    obj.DeviceID = GlobalData.DeviceId;
                    obj.CurrentLoggedInDeviceUser = loggedUserSid;

                    request.AddJsonBody(obj);
                }

                // Any exception while reading hardware data, building the body or sending leaves
                // response null. The status checks below are then skipped, and the method returns
                // null.
                response = await _client.ExecuteAsync(request);


            }
            catch (Exception e)
            {
                _logger.LogError("getauth " + e.Message);
            }

            if (response != null)
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    // A NoContent answer to the gateway-style login turns AuthTokenFromGateway
                    // off. The next login attempt therefore uses the devicetoken endpoint, while
                    // this attempt still returns null.
                    if (GlobalData.AuthTokenFromGateway && response.StatusCode == HttpStatusCode.NoContent)
                    {
                        GlobalData.AuthTokenFromGateway = false;
                        _logger.LogError("device isn't gateway");
                    }
                    else
                    {
                        // Any other non-OK status is logged only if no failure is already being
                        // reported, which keeps repeated retries from flooding the log.
                        if (!TokenExceptionThrown)
                        {
                            TokenExceptionThrown = true;
                            _logger.LogError("GetAuthToken - HttpStatusCode: " + response.StatusCode.ToString());
                        }
                    }
                }
                else
                {
                    if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated == true)
                    {
                        throw new Exception();
                    }
                    else
                    {
                        try
                        {
                            // A body that cannot be parsed is logged once, together with its raw
                            // content, and the method returns null as if the login had failed.
                            myToken = JsonConvert.DeserializeObject<AuthResponse>(response.Content);
                            if (TokenExceptionThrown == true)
                            {
                                TokenExceptionThrown = false;
                                _logger.LogInformation("GetAuthToken!");
                            }
                        }
                        catch (Exception)
                        {
                            if (!TokenExceptionThrown)
                            {
                                TokenExceptionThrown = true;
                                _logger.LogError("GetAuthToken - AS - response: " + response.Content);
                            }
                        }
                    }

                }
            }

            return myToken;
        }

        /// <summary>
        /// result starts at 1, so having no token is treated like an expired one. DateTime.Compare
        /// is positive only when the current UTC time is later than Expiration. For example, with
        /// Expiration at 10:00:00 and now at 10:00:01 the method logs in again, while at exactly
        /// 10:00:00 the old token is still used. The caller's name, filled in through
        /// CallerMemberName, is logged on every check.
        /// </summary>
        private async Task<bool> CheckToken([CallerMemberName] string callerName = "")
        {
            _logger.LogInformation(">>>>CheckToken<<<< " + callerName);

            // Expiration is compared with DateTime.UtcNow, so it is taken as a UTC time.
            var currentUTC = DateTime.UtcNow;

            int result = 1;
            if (CurrentToken != null)
            {
                result = DateTime.Compare(currentUTC, CurrentToken.Expiration);
            }




            AuthResponse tempToken = null;
            if (result > 0)
            {
                // When this login fails, false is returned and the expired token stays in
                // CurrentToken. The next call then tries to log in again.
                tempToken = await GetAuthToken();

                if (tempToken != null)
                {
                    CurrentToken = tempToken;
                    return true;
                }
                else
                {

                    return false;
                }

            }
            else
            {
                return true;
            }



        }

        /// <summary>
        /// Logs in once; null when the login fails, which leaves CurrentToken as it was.
        /// </summary>
        internal async Task<AuthResponse> GetToken()
        {
            // Unlike CheckToken, this always logs in, even while the held token is still valid.
            AuthResponse token = await GetAuthToken();
            if (token == null)
            {
                return null;
            }
            CurrentToken = token;
            return CurrentToken;
        }
        /// <summary>
        /// A token that is held and not yet expired is returned as it is; when none is held or it
        /// has expired, this logs in, looping until a login succeeds.
        /// </summary>
        internal async Task<string> GetTokenString()
        {
            if (CurrentToken != null && DateTime.Compare(DateTime.UtcNow, CurrentToken.Expiration) <= 0)
            {
                return CurrentToken.Token;
            }
            AuthResponse token = null;
            // GetAuthToken is retried back to back with no delay. The method does not return while
            // the backend keeps refusing or cannot be reached.
            while (token == null)
            {
                token = await GetAuthToken();
            }
            CurrentToken = token;
            return CurrentToken.Token;
        }

        /// <summary>
        /// Builds a POST whose body is a buffer of 1,000,000 zero bytes, with RequestFormat set to
        /// None. The request is built only and not sent here; LoadBytes runs it.
        /// </summary>
        internal RestRequest GetUploadRequest(AuthResponse token)
        {
            var request = new RestRequest($"api/report/UploadAnswerPackage4Devíce", Method.Post);
            request.AddHeader("Authorization", $"Bearer {token?.ToString()}");
            request.RequestFormat = DataFormat.None;
            var parameter = new byte[1000000];
            request.AddParameter("", parameter, ParameterType.GetOrPost, true);
            return request;
        }

        /// <summary>
        /// Builds a plain GET for the download endpoint with an Authorization header. Like the
        /// upload request, it is meant to be run through LoadBytes.
        /// </summary>
        internal RestRequest GetDownloadRequest(AuthResponse token)
        {
            var request = new RestRequest($"api/report/DownloadAnswerPackage4Devíce", Method.Get);
            request.AddHeader("Authorization", $"Bearer {token?.ToString()}");
            return request;
        }
        /// <summary>
        /// Runs whatever request it is given on the shared client and reports only whether the
        /// status was OK; the response body is dropped. Exceptions are swallowed without logging
        /// and give false.
        /// </summary>
        internal async Task<bool> LoadBytes(RestRequest loadRequest)
        {
            try
            {
                var response = await _client.ExecuteAsync(loadRequest);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fetches the change-watcher settings for this device, identified by GlobalData.DeviceId
        /// in the query. The result is the parsed object on OK and null on any other status, a
        /// failed login or an exception. There is no NotFound escalation here.
        /// </summary>
        internal async Task<WatcherOverClassDto> GetChangeWatcher()
        {

            if (await CheckToken())
            {
                var request = new RestRequest($"api/watcher/GetChangeWatcher?deviceId={GlobalData.DeviceId.ToString()}", Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                try
                {
                    var response = await _client.ExecuteAsync(request);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // A parse failure throws into the catch below and ends in null, with its
                        // message logged.
                        var oj = JsonConvert.DeserializeObject<WatcherOverClassDto>(response.Content);
                        return oj;
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError("GetAdapters Error:" + e.Message);
                    return null;
                }
            }
            return null;

        }

        public void Test(Guid taskId, welreTix.netcore.Data.RemoteObjects.RemoteEnums.SessionsEnum sessions)
        {
            RestRequest request = null;

            request = new RestRequest($"api/remote/Password?taskId={taskId.ToString()}&session={sessions.ToString()}", Method.Get);
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");


            var response = _client.Execute(request);

        }




        #endregion
    }

}
