/*
 * Sends device status, configuration and inventory data to the server's REST API, one method per
 * endpoint, through the shared RestSharp client _client with the bearer token held in
 * CurrentToken. Each method awaits CheckToken with its own name before it builds a request, and
 * sends nothing when that returns false. POST bodies are DTOs serialized with Newtonsoft.Json,
 * while the GET methods carry a single value in the query string. Transport exceptions are logged
 * and become null, false or "ERROR". In most methods a 404 while a GlobalData gateway flag is set
 * is raised as a plain Exception for the caller to handle.
 */
using welreTix.netcore.Data;
using welreTix.netcore.WebAPI;
using welreTix.timetracking.Lib;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Newtonsoft.Json;
using RestSharp;
using System.Drawing.Imaging;
using System.Net;

namespace welreTix.netcore.WebAPI
{
    public partial class HardwareRestClient
    {
        /// <summary>
        /// Posts an event log DTO and returns the server's copy of it, deserialized from the 200
        /// response body. It returns null when the token check fails, the call throws, or any
        /// status other than 200 comes back without the gateway case.
        /// </summary>
        internal async Task<EventLogDataDto?> InsertAvailableEventlogOffline(EventLogDataDto? eventLogDataDto)
        {
            // CheckToken gates the whole request, so with no usable token the method returns null
            // at the end without touching the network.
            if (await CheckToken("InsertAvailableEventlogOffline"))
            {
                RestResponse? response = null;
                var request = new RestRequest("api/device/InsertInitialEventLogDataOffline", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                // The DTO is serialized with Newtonsoft first and handed to RestSharp as a string,
                // so the JSON on the wire is whatever JsonConvert produces for this object,
                // including for a null argument.
                request.AddJsonBody<string>(JsonConvert.SerializeObject(eventLogDataDto));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    // Exceptions from the HTTP call are caught below and logged, so a network
                    // failure reaches the caller as null rather than as an exception.
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("InsertAvailableWarnlimits Error:" + ex.Message);
                    return null;
                }

                // Only 200 counts as success here, and the body is then deserialized as
                // EventLogDataDto.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<EventLogDataDto>(response.Content);
                }
                else
                {
                    // This method checks GlobalData.IsGateway, while most methods below check
                    // GlobalData.IsGatewayActivated, so which flag is set decides whether a 404
                    // throws here.
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound && GlobalData.IsGateway)
                    {
                        // The plain Exception leaves this method unhandled, unlike every other
                        // failure path, which returns null.
                        throw new Exception();
                    }
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Posts a website status DTO to the availability endpoint and returns true only when the
        /// server answers 202 Accepted.
        /// </summary>
        public async Task<bool> UpdateWebSiteStatus(WebSiteAppDto? websiteAppDto)
        {
            if (await CheckToken("UpdateWebSiteStatus"))
            {
                RestResponse? response = null;
                var request = new RestRequest("api/Availability/UpdateWebSiteStatus", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.AddJsonBody<string>(JsonConvert.SerializeObject(websiteAppDto));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateWebSiteStatus Error:" + ex.Message);
                    return false;
                }

                // A 200 response is not success for this endpoint; any status other than 202 falls
                // through to false or, for 404 with the gateway flag, to an exception.
                if (response.StatusCode == System.Net.HttpStatusCode.Accepted)
                {
                    return true;
                }
                else
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Posts the device configuration DTO and returns true only on 200.
        /// </summary>
        public async Task<bool> UpdateBsiDeviceConfiguration(BsiDeviceConfiguration? configData)
        {
            if (await CheckToken("UpdateBsiDeviceConfiguration"))
            {
                RestResponse? response = null;
                var request = new RestRequest("api/bsi/UpdateBsiDeviceConfiguration", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.AddJsonBody<string>(JsonConvert.SerializeObject(configData));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateBsiDeviceConfiguration Error:" + ex.Message);
                    return false;
                }

                // The response body is logged before the status is checked, so failed responses
                // are logged with their content too.
                _logger.LogInformation("UpdateBsiDeviceConfiguration " + response.Content);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return true;
                }
                else
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the deployment mapping after adjusting its IsDeployed value from GlobalData state
        /// and forceFalse. The DTO is changed in place, so the caller's object carries the adjusted
        /// value afterwards. Success is 202 only.
        /// </summary>
        public async Task<bool> UpdateDeploymentMapping(DeploymentMappingDto mappingDto, bool forceFalse = false, CancellationToken ct = default)
        {
            // While the deployment controller waits for a restart, the mapping object is kept in
            // GlobalData.SavedMappingForDeployment and IsDeployed is left as passed. The same
            // object is still sent below.
            if ((GlobalData.DeploymentControllerWaitForRestart))
            {
                GlobalData.SavedMappingForDeployment = mappingDto;
            }
            else if (mappingDto.IsDeployed != null)
            {
                // Only a false IsDeployed is adjusted: true and null pass through unchanged. With
                // IsDeployed false and forceFalse false the value sent is null; with forceFalse
                // true it stays false.
                if (mappingDto.IsDeployed == false)
                {
                    if (forceFalse)
                    {
                        mappingDto.IsDeployed = false;
                    }
                    else
                    {
                        mappingDto.IsDeployed = null;
                    }
                }
            }
            // Logs the value that will actually be serialized, after the adjustment above.
            _logger.LogInformation($"IsDeployed02 {mappingDto.IsDeployed}");

            if (await CheckToken("UpdateDeploymentMapping"))
            {
                RestResponse? response = null;
                var request = new RestRequest("api/device/UpdateDeploymentMapping", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.AddJsonBody<string>(JsonConvert.SerializeObject(mappingDto));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    // Only this method passes a CancellationToken to the call; a cancellation
                    // raised here is caught below like any other exception and yields false.
                    response = await _client.ExecuteAsync(request, ct);
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateDeploymentMapping Error:" + ex.Message);
                    return false;
                }

                if (response.StatusCode == System.Net.HttpStatusCode.Accepted)
                {
                    return true;
                }
                else
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Posts the image file folder DTO and returns true only on 202 Accepted.
        /// </summary>
        public async Task<bool> UpdateImageFileFolderNetworkState(DeviceImageFilesFolderDto? folderDto)
        {
            if (await CheckToken("UpdateImageFileFolderNetworkState"))
            {
                RestResponse? response = null;
                var request = new RestRequest("api/device/UpdateImageFileFolderNetworkState", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.AddJsonBody<string>(JsonConvert.SerializeObject(folderDto));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateImageFileFolderNetworkState Error:" + ex.Message);
                    return false;
                }

                if (response.StatusCode == System.Net.HttpStatusCode.Accepted)
                {
                    return true;
                }
                else
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Posts the check data and returns the raw 202 response body as a string. Every failure
        /// returns the literal "ERROR" instead of null, so callers have to compare against that
        /// string.
        /// </summary>
        public async Task<string?> CheckWOLBySubDevice(CheckWOLDataDto? CheckWOLDataDto)
        {
            // The DeviceId is logged before the token check, so this line runs even when no
            // request is sent.
            _logger.LogInformation($"CheckWOLBySubDevice {CheckWOLDataDto.DeviceId}");
            if (await CheckToken("CheckWOLBySubDevice"))
            {
                RestResponse? response = null;
                var request = new RestRequest("api/device/CheckWOLBySubDevice", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.AddJsonBody<string>(JsonConvert.SerializeObject(CheckWOLDataDto));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateDeploymentMapping Error:" + ex.Message);
                    return "ERROR";
                }

                // The body is returned unparsed, so its format is whatever the server sends for a
                // 202.
                if (response.StatusCode == System.Net.HttpStatusCode.Accepted)
                {
                    return response.Content;
                }
                else
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    // A non-202 status, apart from 404 in gateway mode, gives the same "ERROR"
                    // result as a transport exception or a failed token check.
                    return "ERROR";
                }
            }
            return "ERROR";
        }

        /// <summary>
        /// Reports the current remote user name through a GET request and returns true only on 200.
        /// </summary>
        public async Task<bool> UpdateDeviceRemoteUser(string? currentUser)
        {
            if (await CheckToken("UpdateDeviceRemoteUser"))
            {
                RestResponse? response = null;
                // The name is joined to the URL by plain concatenation; a null currentUser adds
                // nothing, so the query becomes "currentUser=" with an empty value.
                var request = new RestRequest("api/device/UpdateDeviceRemoteUserName?currentUser=" + currentUser, Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    // The whole exception, not only its message, is written to the log here.
                    _logger.LogError("UpdateDeviceRemoteUser Error:" + ex);
                    return false;
                }

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return true;
                }
                else
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Asks the server to roll out the named image and returns the boolean the server sends
        /// back, not just whether the call succeeded.
        /// </summary>
        public async Task<bool> RolloutBareMetalImage(string imageName)
        {
            if (await CheckToken("RolloutBareMetalImage"))
            {
                RestResponse? response = null;
                var request = new RestRequest("api/device/RolloutBareMetalImage?imageName=" + imageName, Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("RolloutBareMetalImage Error:" + ex);
                    return false;
                }

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // A 200 with body "false" still returns false. This deserialization sits
                    // outside any try, so a body that isn't a JSON boolean throws to the caller.
                    return JsonConvert.DeserializeObject<bool>(response.Content);
                }
                else
                {
                    // Non-200 statuses are logged so that a refused rollout can be told apart from
                    // one the server answered with false.
                    _logger.LogInformation("RolloutBareMetalImage StatusCode:" + response.StatusCode);
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Posts the device info DTO and on 200 also stores it in GlobalData as the current device
        /// info.
        /// </summary>
        public async Task<bool> InsertOrUpdateAmtStatus(IntelvProDeviceInfoDto? amtDto)
        {
            if (await CheckToken("InsertOrUpdateAmtStatus"))
            {
                RestResponse? response = null;
                var request = new RestRequest("api/device/InsertOrUpdatevProDeviceInfo", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.AddJsonBody<string>(JsonConvert.SerializeObject(amtDto));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("InsertOrUpdateAmtStatus Error:" + ex.Message);
                    return false;
                }

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // The cache is updated only after the server accepts the data, so
                    // GlobalData.CurrentIntelDeviceInfo keeps the last successfully sent object,
                    // not the last attempted one.
                    GlobalData.CurrentIntelDeviceInfo = amtDto;
                    _logger.LogInformation("Updated IntelConfig!");
                    return true;
                }
                else
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }

                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Posts the package device info DTO to the insert-or-update endpoint and returns true only
        /// on 200.
        /// </summary>
        public async Task<bool> InsertOrUpdateChocoDeviceInfo(ChocoDeviceInfoDto? chocoDto)
        {
            if (await CheckToken("InsertOrUpdateChocoDeviceInfo"))
            {
                RestResponse? response = null;
                var request = new RestRequest("api/device/InsertOrUpdateChocoDeviceInfo", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.AddJsonBody<string>(JsonConvert.SerializeObject(chocoDto));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("InsertOrUpdateChocoDeviceInfo Error:" + ex.Message);
                    return false;
                }


                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    _logger.LogInformation("Updated ChocoDeviceInfo");
                    return true;
                }
                else
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }

                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the same DTO type as InsertOrUpdateChocoDeviceInfo, but to the search result
        /// endpoint; success is likewise 200 only.
        /// </summary>
        public async Task<bool> UpdateSearchResultChocoDeviceInfo(ChocoDeviceInfoDto? chocoDto)
        {
            if (await CheckToken("UpdateSearchResultChocoDeviceInfo"))
            {
                RestResponse? response = null;
                var request = new RestRequest("api/device/UpdateSearchResultChocoDeviceInfo", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.AddJsonBody<string>(JsonConvert.SerializeObject(chocoDto));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateSearchResultChocoDeviceInfo Error:" + ex.Message);
                    return false;
                }


                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    _logger.LogInformation("UpdateSearchResultChocoDeviceInfo!");
                    return true;
                }
                else
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }

                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Posts the backup DTO and returns true only on 200.
        /// </summary>
        public async Task<bool> InsertOrUpdateGpoBackupData(DeviceGpoBackupDto? backupDto)
        {
            if (await CheckToken("InsertOrUpdateGpoBackupData"))
            {
                RestResponse? response = null;
                var request = new RestRequest("api/device/InsertOrUpdateDeviceGpoBackup", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.AddJsonBody<string>(JsonConvert.SerializeObject(backupDto));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("InsertOrUpdateGpoBackupData Error:" + ex.Message);
                    return false;
                }

                // The status code is logged for every response, before success is decided.
                _logger.LogInformation("InsertOrUpdateGpoBackupData: StatusCode " + response.StatusCode);

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    return true;
                }
                else
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }

                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Serializes the whole list as one JSON array and posts it; success is 202 Accepted only.
        /// </summary>
        public async Task<bool> InsertOrUpdateDeviceScreens(List<NewDeviceScreenDto>? screensDto)
        {
            if (await CheckToken("InsertOrUpdateDeviceScreens"))
            {
                RestResponse? response = null;
                var request = new RestRequest("api/device/SetOrUpdateNewScreens", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.AddJsonBody<string>(JsonConvert.SerializeObject(screensDto));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("InsertOrUpdateDeviceScreens Error:" + ex.Message);
                    return false;
                }

                if (response.StatusCode == System.Net.HttpStatusCode.Accepted)
                {
                    _logger.LogInformation("Updated DeviceScreens!");
                    return true;
                }
                else
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }

                    return false;
                }
            }
            return false;
        }


        //------------------SPD

        public async Task<SpdEmergencyPlanTriggerDto?> InsertOrUpdateEmergencyPlanTriggerByDevice(SpdEmergencyPlanTriggerDto planDto)
        {
            // Posts the trigger DTO and returns the server's version of it from the 200 body, or
            // null on any failure.
            if (await CheckToken("InsertOrUpdateEmergencyPlanTriggerByDevice"))
            {
                RestResponse? response = null;
                var request = new RestRequest("api/device/InsertOrUpdateEmergencyPlanTriggerByDevice", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.AddJsonBody<string>(JsonConvert.SerializeObject(planDto));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("InsertOrUpdateEmergencyPlanTriggerByDevice Error:" + ex.Message);
                    return null;
                }

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // The returned object is a new instance built from the response, not the
                    // planDto that was passed in.
                    return JsonConvert.DeserializeObject<SpdEmergencyPlanTriggerDto>(response.Content);
                }
                else
                {
                    // Failing statuses are logged at error level before the gateway 404 check can
                    // throw.
                    _logger.LogError("InsertOrUpdateEmergencyPlanTriggerByDevice StatusCode:" + response.StatusCode);

                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches the init configuration for one device by id and returns it, or null when the
        /// token check, the call, the status or the parsing fails.
        /// </summary>
        internal async Task<IntelvProConfigurationDto?> GetIntelvProInitConfigOffline(Guid deviceId)
        {
            if (await CheckToken("GetIntelvProInitConfigOffline"))
            {
                RestResponse? response = null;
                // Guid.ToString() uses the default hyphenated 36-character form, so the id is sent
                // as, for example, 00000000-0000-0000-0000-000000000000.
                var request = new RestRequest("api/device/GetIntelvProInitConfigOffline?deviceId=" + deviceId.ToString(), Method.Get);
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

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // The full response body is logged before parsing, so a body that fails to
                    // parse can still be seen in the log.
                    _logger.LogInformation("GetIntelvProInitConfig CONTENT: " + response.Content);
                    // Parsing is wrapped here, so a malformed 200 body turns into null instead of
                    // an exception.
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
                else
                {
                    // Like InsertAvailableEventlogOffline, this uses GlobalData.IsGateway rather
                    // than IsGatewayActivated to decide whether a 404 throws.
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound && GlobalData.IsGateway)
                    {
                        throw new Exception();
                    }
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Asks the server to remove a user by id and returns the boolean from the 200 body, with
        /// parsing errors turned into false.
        /// </summary>
        internal async Task<bool> RemoveRandomUserOffline(Guid userId)
        {
            if (await CheckToken("RemoveRandomUserOffline"))
            {
                RestResponse? response = null;
                var request = new RestRequest("api/device/RemoveRandomUserOffline?userId=" + userId.ToString(), Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("RemoveRandomUserOffline Error:" + ex.Message);
                    return false;
                }

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    _logger.LogInformation("RemoveRandomUserOffline CONTENT: " + response.Content);
                    try
                    {
                        return JsonConvert.DeserializeObject<bool>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("RemoveRandomUserOffline Error:" + ex.Message);
                        return false;
                    }
                }
                else
                {
                    // This method never throws on a 404; every non-200 status, in gateway mode or
                    // not, simply returns false.
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Same request and parsing as RemoveRandomUserOffline against the non-offline endpoint,
        /// but here a 404 throws while GlobalData.IsGateway is set.
        /// </summary>
        internal async Task<bool> RemoveRandomUser(Guid userId)
        {
            if (await CheckToken("RemoveRandomUser"))
            {
                RestResponse? response = null;
                var request = new RestRequest("api/device/RemoveRandomUser?userId=" + userId.ToString(), Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("RemoveRandomUser Error:" + ex.Message);
                    return false;
                }

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    _logger.LogInformation("RemoveRandomUser CONTENT: " + response.Content);
                    try
                    {
                        // The server's answer decides the result, so a 200 carrying "false"
                        // returns false just like a failed call.
                        return JsonConvert.DeserializeObject<bool>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("RemoveRandomUser Error:" + ex.Message);
                        return false;
                    }
                }
                else
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.NotFound && GlobalData.IsGateway)
                    {
                        throw new Exception();
                    }
                    return false;
                }
            }

            // Reached only when CheckToken returned false, so no request was made.
            return false;
        }
    }
}
