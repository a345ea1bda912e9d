/*
 * Wraps a series of authenticated REST calls from the device to its server using a shared
 * RestSharp client, a shared logger and a current bearer token. Each method first awaits
 * CheckToken with its own name and returns its failure value (null, false or Guid.Empty) without
 * sending anything if that check fails. It then builds a request, sends it, and maps the HTTP
 * status to a typed result: reads expect 200 and deserialize the body with Json.NET, while most
 * writes expect 202. Transport and parse errors are logged and turned into the failure value.
 * Several methods instead throw a bare Exception on 404 when GlobalData.IsGatewayActivated is set,
 * so callers must handle both styles.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.Data.RemoteObjects.BackGroundModels;
using welreTix.netcore.Data.RemoteObjects.Files;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.Enum;

using welreTix.netcore.WebAPI;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using RestSharp;

namespace welreTix.netcore.WebAPI
{
    public partial class HardwareRestClient
    {
        /// <summary>
        /// Fetches the event log entries for this device as a list, or null on token, transport,
        /// status or parse failure.
        /// </summary>
        public async Task<List<EventLogDataDto>> GetEventlogDataForDevice()
        {
            // The token is read from CurrentToken only after this check passes, so the check must
            // come before the header is built.
            if (await CheckToken("GetEventlogDataForDevice"))
            {
                RestRequest request = new("api/device/GetEventLogDataForDevice", Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                RestResponse response = null;
                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception e)
                {
                    // Logs the whole exception, stack trace included, where most other methods
                    // here log only ex.Message.
                    _logger.LogError("GetEventlogDataForDevice: " + e);
                    return null;
                }
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<List<EventLogDataDto>>(response.Content);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError("GetEventlogDataForDevice: " + e);
                        return null;
                    }
                }
                // With the gateway active, a 404 escapes as an exception with no message, unlike
                // every other failure here, which returns null. The throw sits outside any try, so
                // it reaches the caller.
                if(response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
                _logger.LogError("GetEventlogDataForDevice StatusCode: " + response.StatusCode);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Posts the feature configuration and reports success only on 202 Accepted. Any other
        /// status, a 404 included, gives false without a log entry.
        /// </summary>
        public async Task<bool> SetIntelvProDeviceFeatureConfig(IntelvProFeatureConfigurationsDto featureData)
        {
            if (await CheckToken("SetIntelvProDeviceFeatureConfig"))
            {
                RestResponse response = null;
                RestRequest request = new("api/device/SetIntelvProDeviceFeatureConfigByDevice", Method.Post);
                // The DTO is serialized to a JSON string by Json.NET first, and that string is
                // handed to AddJsonBody.
                request.AddJsonBody(JsonConvert.SerializeObject(featureData));
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.RequestFormat = DataFormat.Json;
                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("SetIntelvProDeviceFeatureConfig Error:" + ex.Message);
                    return false;
                }
                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Reads the device's feature configuration. The raw body is logged at information level
        /// before it is parsed.
        /// </summary>
        public async Task<IntelvProFeatureConfigurationsDto> GetIntelvProDeviceFeatureConfig()
        {
            if (await CheckToken("GetIntelvProDeviceFeatureConfig"))
            {
                RestRequest request = new("api/device/GetIntelvProDeviceFeatureConfig", Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                RestResponse response = null;
                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetIntelvProDeviceConfigurationInfo Error:" + ex.Message);
                    return null;
                }
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    _logger.LogInformation("GetIntelvProDeviceFeatureConfig" + response.Content);
                    try
                    {
                        return JsonConvert.DeserializeObject<IntelvProFeatureConfigurationsDto>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetIntelvProDeviceConfigurationInfo Error:" + ex.Message);
                        return null;
                    }

                }
                // A 404 throws only when the gateway is active. Without the gateway, it and every
                // other non-200 status give null.
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Reads the initial configuration. There is no final log for unexpected statuses, so a
        /// non-200 that is not a gateway 404 drops through to the closing return null silently.
        /// </summary>
        public async Task<IntelvProConfigurationDto> GetIntelvProInitConfig()
        {
            if (await CheckToken("GetIntelvProInitConfig"))
            {
                RestResponse response = null;
                RestRequest request = new("api/device/GetIntelvProInitConfig", Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("IntelvProConfigurationDto Error:" + ex.Message);
                    return null;
                }
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    _logger.LogInformation("GetIntelvProInitConfig CONTENT: " + response.Content);
                    try
                    {
                        return JsonConvert.DeserializeObject<IntelvProConfigurationDto>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("IntelvProConfigurationDto Error:" + ex.Message);
                        return null;
                    }
                }
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
            }
            return null;
        }

        /// <summary>
        /// Lists the web sites and apps tied to this device from the availability API, logging the
        /// raw body before deserializing it.
        /// </summary>
        public async Task<List<WebSiteAppDto>> GetWebSitesByDeviceId()
        {
            if (await CheckToken("GetWebSitesByDeviceId"))
            {
                RestResponse response = null;
                RestRequest request = new("api/availability/GetWebSitesByDeviceId", Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetWebSitesByDeviceId Error:" + ex.Message);
                    return null;
                }
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    _logger.LogInformation("GetWebSitesByDeviceId CONTENT: " + response.Content);
                    try
                    {
                        List<WebSiteAppDto> items = JsonConvert.DeserializeObject<List<WebSiteAppDto>>(response.Content);
                        return items;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetWebSitesByDeviceId Error:" + ex.Message);
                        return null;
                    }
                }
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Publishes the device's public key, read from the "AgentDeviceKey" entry, together with
        /// GlobalData.DeviceId. It returns true only on 202.
        /// </summary>
        internal async Task<bool> SetDeviceKey()
        {
            if (await CheckToken("SetDeviceKey"))
            {
                string publicDeviceKey = null;
                publicDeviceKey = Utils.GetKey("AgentDeviceKey");
                // A null or empty key skips the request entirely. It is logged and false is
                // returned, so nothing is sent.
                if (!string.IsNullOrEmpty(publicDeviceKey))
                {
                    RestResponse response = null;
                    SequenceDevice device = new()
                    {
                        DeviceId = GlobalData.DeviceId,
                        PublicKey = publicDeviceKey
                    };
                    RestRequest request = new("api/remote/SetDeviceKey", Method.Post);
                    request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                    // This method also sets an explicit Content-Type header, which the other JSON
                    // posts in this class do not.
                    request.AddHeader("Content-Type", "application/json");
                    request.AddJsonBody(JsonConvert.SerializeObject(device));
                    request.RequestFormat = DataFormat.Json;
                    try
                    {
                        // Uses the synchronous Execute, so the calling thread blocks until the
                        // server answers, even though the method is async.
                        response = _client.Execute(request);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError("SetDeviceKey: " + e);
                        return false;
                    }
                    if (response.StatusCode == HttpStatusCode.Accepted)
                    {
                        return true;
                    }
                    // As in the readers, a 404 with the gateway active becomes an exception, while
                    // other non-202 statuses are logged and give false.
                    if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    _logger.LogError("SetDeviceKey StatusCode: " + response.StatusCode);
                    return false;
                }
                _logger.LogError("publicDeviceKey: " + publicDeviceKey);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Sends the whole list of user names in one post. Only 202 counts as success, and non-202
        /// replies are not logged.
        /// </summary>
        public async Task<bool> InsertUserNames(List<UserNameDto> username)
        {
            if (await CheckToken("InsertUserNames"))
            {
                RestResponse response = null;
                RestRequest request = new("api/device/InsertUserNames", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(username));
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.RequestFormat = DataFormat.Json;
                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("InsertUserNames Error:" + ex.Message);
                    return false;
                }
                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Reports a login state change for one user by posting a single UserNameDto. The endpoint
        /// name is unrelated to the payload.
        /// </summary>
        public async Task<bool> ChangeRemoteStatus(string name, UserEnum state)
        {
            if (await CheckToken("ChangeRemoteStatus"))
            {
                RestResponse response = null;
                // The device id always comes from GlobalData, never from the caller.
                var userDto = new UserNameDto() { LoggingState = state, DeviceGuid = GlobalData.DeviceId, Username = name };
                RestRequest request = new("api/device/UpdateAdapters", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(userDto));
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.RequestFormat = DataFormat.Json;
                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("ChangeRemoteStatus Error:" + ex.Message);
                    return false;
                }
                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the bare-metal flag as a query-string GET. Unlike the posts here, success is 200
        /// OK rather than 202.
        /// </summary>
        public async Task<bool> UpdateIsBaremetalRollout(bool isBaremetal)
        {
            if (await CheckToken("UpdateIsBaremetalRollout"))
            {
                // bool.ToString writes "True" or "False", so passing true builds
                // "api/device/UpdateIsBaremetal?isBaremetal=True".
                string url = "api/device/UpdateIsBaremetal?isBaremetal=" + isBaremetal;
                RestRequest request = new(url, Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                try
                {
                    // The send and the status check are both inside the try, so any exception at
                    // this point is logged and becomes false.
                    RestResponse response = await _client.ExecuteAsync(request);
                    _logger.LogInformation("UpdateIsBaremetalRollout StatusCode" + response.StatusCode);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    _logger.LogError(" UpdateIsBaremetalRollout Error:" + ex.Message);
                    return false;
                }
            }
            return false;
        }



        /// <summary>
        /// Asks the server for a download by posting the FileTask. It returns the parsed
        /// DownloadFileDto on 200, or null otherwise.
        /// </summary>
        public async Task<DownloadFileDto> GetFilesToDownLoad(FileTask file)
        {
            if (await CheckToken("GetFilesToDownLoad"))
            {
                RestRequest request = new("api/remote/DownloadFile", Method.Post);
                // The JSON body is attached through AddParameter with a content-type string as the
                // first argument, not through AddJsonBody as the methods above do.
                request.AddParameter("application/json;charset=utf-8", JsonConvert.SerializeObject(file), true);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.RequestFormat = DataFormat.Json;
                try
                {
                    // Synchronous send. Both the call and the deserialization are inside the try,
                    // so a bad body is logged and gives null.
                    var response = _client.Execute(request);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<DownloadFileDto>(response.Content);
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetFilesToDownLoads Error:" + ex.Message);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Posts one UploadFilePart and returns true only on 202. It blocks on the synchronous
        /// Execute like the other file calls.
        /// </summary>
        public async Task<bool> UploadFiles(UploadFilePart file)
        {
            if (await CheckToken("UploadFiles"))
            {
                RestRequest request = new("api/remote/UploadFiles", Method.Post);
                request.AddParameter("application/json;charset=utf-8", JsonConvert.SerializeObject(file), true);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.RequestFormat = DataFormat.Json;
                try
                {
                    var response = _client.Execute(request);
                    if (response.StatusCode == HttpStatusCode.Accepted)
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    _logger.LogError("UploadFiles Error:" + ex.Message);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts an upload by posting the first part and returns the Guid the server answers with
        /// on 200.
        /// </summary>
        public async Task<Guid> UploadFileFirst(UploadFirstFile file)
        {
            if (await CheckToken("UploadFileFirst"))
            {
                RestRequest request = new("api/remote/UploadFilefirstPart", Method.Post);
                request.AddParameter("application/json;charset=utf-8", JsonConvert.SerializeObject(file), true);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.RequestFormat = DataFormat.Json;
                try
                {
                    var response = _client.Execute(request);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // The body must be a JSON string holding a Guid, for example a quoted
                        // "3f2a...-..." value. Anything else throws into the catch below.
                        return JsonConvert.DeserializeObject<Guid>(response.Content);
                    }
                    // Every failure path, status, exception or token, yields Guid.Empty, so
                    // callers cannot tell the causes apart.
                    return Guid.Empty;
                }
                catch (Exception ex)
                {
                    _logger.LogError("UploadFileFirst Error:" + ex.Message);
                    return Guid.Empty;
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Deletes a file on the server through a GET whose query carries the device id, ticket id
        /// and file id. Success is 202.
        /// </summary>
        public async Task<bool> Remove(Guid fileId, Guid ticketId)
        {
            if (await CheckToken("Remove"))
            {
                // The ids are joined into the URL with plain string concatenation.
                RestRequest request = new("api/remote/DeleteFile?deviceGuid=" + GlobalData.DeviceId + "&ticketId=" + ticketId + "&fileId=" + fileId, Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                try
                {
                    var response = _client.Execute(request);
                    if (response.StatusCode == HttpStatusCode.Accepted)
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    _logger.LogError("Remove file Error:" + ex.Message);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Probes the download path with a plain GET. Only 200 counts as success.
        /// </summary>
        public async Task<bool> DownloadTest()
        {
            if (await CheckToken("DownloadTest"))
            {
                RestRequest request = new("api/remote/DownloadTest", Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                try
                {
                    var response = await _client.ExecuteAsync(request);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    _logger.LogError(" DownloadTest Error:" + ex.Message);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Probes the upload path by posting a fixed-size payload and expecting 202.
        /// </summary>
        public async Task<bool> UploadTest()
        {
            if (await CheckToken("UploadTest"))
            {
                // Json.NET writes byte arrays as base64, so these 10,000 bytes become a
                // 13,336-character string (3,334 groups of 4).
                byte[] data = new byte[10000];
                RestRequest request = new("api/remote/UploadTest", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.AddJsonBody(JsonConvert.SerializeObject(data));
                try
                {
                    RestResponse response = await _client.ExecuteAsync(request);
                    if (response.StatusCode == HttpStatusCode.Accepted)
                    {
                        return true;
                    }
                    if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        // This throw is inside the try, so the catch below takes it. A gateway 404
                        // here therefore gives false and is logged under the "UploadFileFirst"
                        // label.
                        throw new Exception();
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    _logger.LogError("UploadFileFirst Error:" + ex.Message);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Fetches the monitoring settings for this device as a JSON text.
        /// </summary>
        public async Task<string> GetWatcher()
        {
            if (await CheckToken("GetWatcher"))
            {
                RestResponse response = null;

                RestRequest request = new("api/report/GetMonitoringSettingsJson?deviceGuid=" + GlobalData.DeviceId, Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetUserNames Error:" + ex.Message);
                    return null;
                }
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        // The server wraps the settings in a JSON string literal. Deserializing to
                        // string unwraps one level and returns the inner text for the caller to
                        // parse.
                        string tmp = JsonConvert.DeserializeObject<string>(response.Content);
                        return tmp;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetUserNames Error:" + ex.Message);
                        return null;
                    }
                }
                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    // Json.NET serializes null as the four-character text "null", so 204 No
                    // Content returns "null" rather than a C# null. Callers can tell "no settings"
                    // apart from a failure this way.
                    return JsonConvert.SerializeObject(null);
                }
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Polls for watcher changes for this device. It returns the parsed object on 200, throws
        /// on a gateway 404 and otherwise drops to the closing null.
        /// </summary>
        internal async Task<WatcherOverClassDto> GetChanges()
        {
            if (await CheckToken("GetChanges"))
            {
                RestRequest request = new("api/watcher/GetChangeWatcher?deviceId=" + GlobalData.DeviceId, Method.Get);
                RestResponse response = null;
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("WatcherOverClassDto Error:" + ex.Message);
                    return null;
                }
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<WatcherOverClassDto>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("WatcherOverClassDto Error:" + ex.Message);
                        return null;
                    }
                }
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
            }
            return null;
        }



        /// <summary>
        /// Requests a remote session room for the given device and ticket. When no session type is
        /// passed, NtAdmin is used.
        /// </summary>
        public async Task<RemoteRoom> GetRoom(Guid deviceId, Guid ticketId, bool isReboot, RemoteEnums.SessionsEnum? enums = null)
        {
            if (await CheckToken("GetRoom"))
            {
                RestRequest request = new("api/remote/GetRoom", Method.Post);
                RestResponse response = null;
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                // A null enums is replaced by RemoteEnums.SessionsEnum.NtAdmin before it is
                // serialized into the GetRoom body.
                request.AddJsonBody(JsonConvert.SerializeObject(new GetRoom() { DeviceId = deviceId, IsReboot = isReboot, TicketId = ticketId, Session = enums == null ? RemoteEnums.SessionsEnum.NtAdmin : enums.Value }));
                request.RequestFormat = DataFormat.Json;
                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetRoom Error:" + ex.Message);
                    return null;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // This deserialization is not wrapped in a try, unlike the other readers, so a
                    // malformed 200 body reaches the caller as an exception.
                    return JsonConvert.DeserializeObject<RemoteRoom>(response.Content);
                }
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
                // The log records only whether a session type was passed (enums.HasValue), not
                // which one.
                _logger.LogError("GetRoom: StatusCode: " + response.StatusCode + " session" + enums.HasValue);
                _logger.LogError("GetRoom: NULL");
                return null;
            }
            return null;
        }
    }
}
