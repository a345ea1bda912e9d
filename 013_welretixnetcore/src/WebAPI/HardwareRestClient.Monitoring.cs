/*
 * Fetches this device's monitoring configuration from the server and sends heartbeat and
 * file-watch data back to it. Each method first awaits CheckToken and sends a request only when
 * that passes. It attaches CurrentToken.Token as a bearer header, sends through the shared
 * _client, and maps the reply to a DTO or a bool. Most failures become null or false, often with a
 * log entry. Six methods instead throw a bare Exception on 404 while GlobalData.IsGatewayActivated
 * is set, so callers must handle that. SendHeartBeat also writes shared state: it stamps
 * GlobalData heartbeat fields and clears CurrentToken on 401.
 */
using welreTix.netcore.Controller.VirtualMachineController;
using welreTix.netcore.Data;
using welreTix.netcore.WebAPI;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RestSharp;
using System.Net;
using System.ServiceProcess;

namespace welreTix.netcore.WebAPI
{
    public partial class HardwareRestClient
    {
        /// <summary>
        /// Asks the server for the services configured for deviceId and returns only those marked
        /// for watching. It returns null when the token check fails, the call throws, the status is
        /// not OK, or the body does not parse. It returns an empty list when the server lists
        /// services but none are watched.
        /// </summary>
        public async Task<List<ServiceDto>> GetServiceToWatch(Guid deviceId)
        {
            // When CheckToken returns false, no request is sent and control drops to the final
            // return null.
            if (await CheckToken("GetServiceToWatch"))
            {
                // The Guid goes into the query through its default ToString form, so the server
                // receives the hyphenated form.
                var request = new RestRequest("api/Availability/GetServicesClient?deviceId=" + deviceId.ToString(), Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                RestResponse response = null;

                // A thrown call is logged by message only and ends the method with null before any
                // status is read, so the code below can rely on response being set.
                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetServiceToWatch Error:" + ex.Message);
                    return null;
                }


                // Only 200 counts as success; every other code, including other 2xx codes, goes to
                // the else branch.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    List<ServiceDto> list = null;
                    try
                    {
                        // A parse error is logged and leaves list null, which then takes the null
                        // return below. A body of JSON null gives the same result without a log
                        // entry.
                        list = JsonConvert.DeserializeObject<List<ServiceDto>>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetServiceToWatch Error:" + ex.Message);
                    }

                    if (list != null)
                    {
                        // Example: three services, two with WatchStatus true, give a two-element
                        // list. Entries with any other value are dropped.
                        var watchList = list.Where(x => x.WatchStatus == true);

                        if (watchList != null)
                        {
                            return watchList.ToList();
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    // A 404 while the gateway is active throws a bare Exception to the caller
                    // instead of returning null. Because this check comes before the log call,
                    // that case leaves no log entry here.
                    if (response?.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    _logger.LogError("GetServiceToWatch StatusCode:" + response.StatusCode.ToString());
                }
            }

            return null;
        }

        /// <summary>
        /// Fetches the power-state watcher settings; the URL carries no device id, only the bearer
        /// header. It follows the same shape as GetServiceToWatch: null on a failed token check,
        /// thrown call, unparsable body or non-OK status, and a thrown Exception on 404 with the
        /// gateway active.
        /// </summary>
        public async Task<DevicePowerStateWatcherDto?> GetPowerStateWatcher()
        {
            if (await CheckToken("GetPowerStateWatcher"))
            {
                var request = new RestRequest("api/Availability/GetPowerStateWatcher", Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                RestResponse response = null;


                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetPowerStateWatcher Error:" + ex.Message);
                    return null;
                }


                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The nullable type argument lets a JSON null body come back as null, which
                    // then takes the same null return as a parse failure.
                    DevicePowerStateWatcherDto? document = null;
                    try
                    {
                        document = JsonConvert.DeserializeObject<DevicePowerStateWatcherDto?>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetPowerStateWatcher Error:" + ex.Message);
                    }

                    if (document != null)
                    {
                        return document;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    // Unlike GetServiceToWatch, this logs the status before the gateway check, so
                    // a 404 that throws still leaves a log entry.
                    _logger.LogError("GetPowerStateWatcher StatusCode:" + response.StatusCode.ToString());
                    if (response?.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Fetches which emergency-plan triggers are available to this device. The flow matches
        /// GetPowerStateWatcher, including logging before the throw on 404 with the gateway active.
        /// </summary>
        public async Task<AvailableEmergencyPlanTriggerDto?> GetAvailableEmergencyPlanTrigger()
        {
            if (await CheckToken("GetAvailableEmergencyPlanTrigger"))
            {
                var request = new RestRequest("api/Device/GetAvailableEmergencyPlanTriggerByDevice", Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                RestResponse response = null;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetAvailableEmergencyPlanTrigger Error:" + ex.Message);
                    return null;
                }


                if (response.StatusCode == HttpStatusCode.OK)
                {
                    AvailableEmergencyPlanTriggerDto? dto = null;

                    try
                    {
                        dto = JsonConvert.DeserializeObject<AvailableEmergencyPlanTriggerDto?>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetAvailableEmergencyPlanTrigger Error:" + ex.Message);
                    }

                    if (dto != null)
                    {
                        return dto;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    _logger.LogError("GetAvailableEmergencyPlanTrigger StatusCode:" + response.StatusCode.ToString());
                    if (response?.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Fetches the emergency-plan trigger set for this device. It uses the same request, parse
        /// and 404 rules as GetAvailableEmergencyPlanTrigger but maps to
        /// SpdEmergencyPlanTriggerDto.
        /// </summary>
        public async Task<SpdEmergencyPlanTriggerDto?> GetEmergencyPlanTrigger()
        {
            if (await CheckToken("GetEmergencyPlanTrigger"))
            {
                var request = new RestRequest("api/Device/GetEmergencyPlanTriggerByDevice", Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                RestResponse response = null;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetEmergencyPlanTrigger Error:" + ex.Message);
                    return null;
                }


                if (response.StatusCode == HttpStatusCode.OK)
                {
                    SpdEmergencyPlanTriggerDto? dto = null;

                    try
                    {
                        dto = JsonConvert.DeserializeObject<SpdEmergencyPlanTriggerDto?>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetEmergencyPlanTrigger Error:" + ex.Message);
                    }

                    if (dto != null)
                    {
                        return dto;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    _logger.LogError("GetEmergencyPlanTrigger StatusCode:" + response.StatusCode.ToString());
                    if (response?.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Fetches the USB devices to watch for GlobalData.DeviceId, so that value has to be set
        /// before this is called.
        /// </summary>
        public async Task<List<UsbDeviceDataDto>> GetUsbDevicesToWatch()
        {
            if (await CheckToken("GetUsbDevicesToWatch"))
            {
                var request = new RestRequest("api/device/GetUsbDevicesToWatch?deviceId=" + GlobalData.DeviceId.ToString(), Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                RestResponse response = null;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetUsbDevicesToWatch Error:" + ex.Message);
                    return null;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Deserialization sits outside any try here, so a malformed body throws to the
                    // caller instead of being logged and turned into null.
                    return JsonConvert.DeserializeObject<List<UsbDeviceDataDto>?>(response.Content);
                }
                else
                {
                    // Non-OK statuses are not logged here. A 404 with the gateway active throws;
                    // every other code returns null.
                    if (response?.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Fetches the file-watch entries for deviceId. The call and the parse share one try, so a
        /// transport or parse exception is logged as its full text, stack trace included, and null
        /// is returned. A non-OK status returns null with no log entry.
        /// </summary>
        public async Task<List<FileWatchDto>> GetFileWatchData(Guid deviceId)
        {
            if (await CheckToken("GetFileWatchData"))
            {
                var request = new RestRequest("api/device/GetFileWatchData?deviceId=" + deviceId.ToString(), Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");

                try
                {
                    var response = await _client.ExecuteAsync(request);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<List<FileWatchDto>?>(response.Content);
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetFileWatchData: " + ex); return null;
                }
            }
            return null;
        }


        /// <summary>
        /// Fetches process-monitoring settings with the same single-try pattern as
        /// GetFileWatchData. There is no 404 gateway check, so a 404 simply yields null.
        /// </summary>
        public async Task<ProcessMonitoringDto?> GetProcessMonitoringData()
        {
            if (await CheckToken("GetProcessMonitoringData"))
            {
                var request = new RestRequest("api/device/GetProcessMonitoring", Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");

                try
                {
                    var response = await _client.ExecuteAsync(request);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<ProcessMonitoringDto?>(response.Content);
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetProcessMonitoringData: " + ex); return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches the ChocoDeviceAutoUdpateInfoDto for the device using the single-try pattern: a
        /// non-OK status, a thrown call or a bad body all yield null.
        /// </summary>
        public async Task<ChocoDeviceAutoUdpateInfoDto?> GetChocoDeviceAutoUpdateInfo()
        {
            if (await CheckToken("GetChocoDeviceAutoUpdateInfo"))
            {
                var request = new RestRequest("api/device/GetChocoDeviceAutoUpdateInfo", Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");

                try
                {
                    var response = await _client.ExecuteAsync(request);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<ChocoDeviceAutoUdpateInfoDto?>(response.Content);
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetChocoDeviceAutoUpdateInfo: " + ex); return null;
                }
            }
            return null;
        }
        /// <summary>
        /// Fetches the virtual-machine controller list and accepts two body shapes: a plain JSON
        /// array, or that array wrapped once more as a JSON string.
        /// </summary>
        public async Task<List<VirtualMachineDevice>?> GetDeviceVmControllerInfo()
        {
            if (await CheckToken("GetDeviceVmControllerInfo"))
            {
                var request = new RestRequest("api/device/GetDeviceVirtualControllerInfo", Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");

                try
                {
                    var response = await _client.ExecuteAsync(request);
                    // Unlike the single-try methods above, this logs a non-OK status with its code
                    // before returning null.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        _logger.LogError("GetDeviceVmControllerInfo StatusCode: " + response.StatusCode);
                        return null;
                    }

                    // An empty or whitespace-only body counts as no data and is never handed to
                    // the parser.
                    if (string.IsNullOrWhiteSpace(response.Content))
                    {
                        return null;
                    }

                    var text = response.Content.Trim();

                    // Trimming first means leading whitespace cannot hide the quote. Example: the
                    // quoted body "[{...}]" is first read as a string, giving the inner text
                    // [{...}], which is then parsed as the list. An unquoted body is parsed
                    // directly.
                    if (text.StartsWith("\""))
                    {
                        return JsonConvert.DeserializeObject<List<VirtualMachineDevice>>(JsonConvert.DeserializeObject<string>(text));
                    }

                    return JsonConvert.DeserializeObject<List<VirtualMachineDevice>>(text);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetDeviceVmControllerInfo: " + ex);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches the ProxmoxDeviceDto list. The typed ExecuteAsync&lt;string&gt; has RestSharp
        /// turn the body into a string in response.Data, and that string is then parsed as the
        /// list. A null Data makes Newtonsoft throw on the null input, which the catch logs and
        /// turns into null.
        /// </summary>
        public async Task<List<ProxmoxDeviceDto>?> GetDeviceProxmoxControllerInfo()
        {
            if (await CheckToken("GetDeviceProxmoxControllerInfo"))
            {
                var request = new RestRequest("api/device/GetDeviceProxmoxControllerInfo", Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");

                try
                {
                    var response = await _client.ExecuteAsync<string>(request);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<List<ProxmoxDeviceDto>?>(response.Data);
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetDeviceProxmoxControllerInfo: " + ex); return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches device-manager data from the GetPnPDeviceInfo endpoint; every failure yields
        /// null. Log lines from the catch carry the DeviceManagerDataDto prefix.
        /// </summary>
        public async Task<DeviceManagerDataDto?> GetDeviceManagerInfo()
        {
            if (await CheckToken("GetDeviceManagerInfo"))
            {
                var request = new RestRequest("api/device/GetPnPDeviceInfo", Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");

                try
                {
                    var response = await _client.ExecuteAsync(request);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<DeviceManagerDataDto?>(response.Content);

                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError("DeviceManagerDataDto: " + ex); return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches the GetBsiQueElementsDto with the single-try pattern. A non-OK status returns
        /// null without a log entry; an exception is logged in full.
        /// </summary>
        public async Task<GetBsiQueElementsDto?> GetBsiQueElements()
        {
            if (await CheckToken("GetBsiQueElements"))
            {
                var request = new RestRequest("api/BSI/GetBsiQueElements", Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");

                try
                {
                    var response = await _client.ExecuteAsync(request);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                            return JsonConvert.DeserializeObject<GetBsiQueElementsDto?>(response.Content);
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetBsiQueElements: " + ex); return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches the USB-watch settings for GlobalData.DeviceId. Only the exception message is
        /// logged, not the whole exception, and a non-OK status returns null silently.
        /// </summary>
        public async Task<UsbWatcherSettingsDeviceDto?> GetUsbWatchSettings()
        {
            if (await CheckToken("GetUsbWatchSettings"))
            {
                var request = new RestRequest("api/device/GetUsbWatchSettings?deviceId=" + GlobalData.DeviceId.ToString(), Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");

                RestResponse response = null;
                try
                {
                    response = await _client.ExecuteAsync(request);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<UsbWatcherSettingsDeviceDto?>(response.Content);
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError("UsbWatcherSettingsDeviceDto Error:" + ex.Message);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches GPO backup data. A non-OK status is logged with its code before null is
        /// returned, and exceptions are logged by message only.
        /// </summary>
        public async Task<DeviceGpoBackupDto?> GetDeviceGpoBackupData()
        {
            if (await CheckToken("GetDeviceGpoBackupData"))
            {
                var request = new RestRequest("api/device/GetDeviceGpoBackupData", Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                RestResponse response = null;

                try
                {
                    response = await _client.ExecuteAsync(request);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<DeviceGpoBackupDto?>(response.Content);
                    }
                    _logger.LogError("GetDeviceGpoBackupData StatusCode: " + response.StatusCode.ToString());
                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetDeviceGpoBackupData Error:" + ex.Message);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true only when the server answers OK. A non-OK status or a thrown call is
        /// logged and falls through to the final return false.
        /// </summary>
        public async Task<bool> RemoveLastGPOReport()
        {
            // A failed token check returns false without sending anything, the same result a
            // failed request gives, so callers cannot tell the two apart.
            if (await CheckToken("RemoveLastGPOReport"))
            {
                var request = new RestRequest("api/report/RemoveLastGPOReport", Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                RestResponse response = null;

                try
                {
                    response = await _client.ExecuteAsync(request);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                    _logger.LogError("GetDeviceGpoBackupData StatusCode: " + response.StatusCode.ToString());
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetDeviceGpoBackupData Error:" + ex.Message);
                }
            }
            else
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Fetches the last deployment mapping for GlobalData.DeviceId. A non-OK status or a thrown
        /// call yields null.
        /// </summary>
        public async Task<DeploymentMappingDto?> GetLastDeploymentMapping()
        {
            if (await CheckToken("GetLastDeploymentMapping"))
            {
                var request = new RestRequest("api/device/GetLastDeploymentMapping?deviceId=" + GlobalData.DeviceId.ToString(), Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                RestResponse response = null;

                try
                {
                    response = await _client.ExecuteAsync(request);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // The raw body goes to the information log before parsing, so the full
                        // mapping appears in the log on every successful call, even if the parse
                        // then throws.
                        _logger.LogInformation("DeserializeObject<DeploymentMappingDto>(response.Content) \n" + response.Content);
                        return JsonConvert.DeserializeObject<DeploymentMappingDto?>(response.Content);
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetLastDeploymentMapping Error:" + ex.Message);
                    return null;
                }
            }
            return null;
        }


        /// <summary>
        /// Posts one file-watch entry as JSON for the server to insert or update.
        /// </summary>
        public async Task<bool> UpdateFileWatchData(FileWatchDto fileData)
        {
            if (await CheckToken("UpdateFileWatchData"))
            {
                var request = new RestRequest("api/Device/InsertOrUpdateFileWatchData", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(fileData));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;

                try
                {
                    var response = await _client.ExecuteAsync(request);

                    // Only 202 Accepted counts as success; a 200 or any other code returns false
                    // with no log entry.
                    if (response.StatusCode == HttpStatusCode.Accepted)
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateFileWatchData Error:" + ex.Message);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Posts heartbeat data and records each outcome in GlobalData for other code to read. It
        /// returns true only on 202 Accepted.
        /// </summary>
        public async Task<bool> SendHeartBeat(HeadHeartBeatData headHeartBeatData)
        {
            if (await CheckToken("SendHeartBeat"))
            {
                // TLSInfo is copied onto the caller's object before it is serialized, so it
                // travels in the body. The caller's instance keeps that value afterwards.
                headHeartBeatData.TLSInfo = GlobalData.TLSInfo;
                RestResponse response = null;

                var request = new RestRequest("api/Availability/SetHeartbeatDataRemote", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(headHeartBeatData));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("SendHeartBeat Error:" + ex.Message);
                    // No server reply exists on this path, so InternalServerError is recorded to
                    // mark the heartbeat as failed.
                    GlobalData.LastHeartBeatResponseStatus = HttpStatusCode.InternalServerError;
                    return false;
                }
                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    // LastHeartBeat takes local time and is set only on a 202. Every other outcome
                    // leaves it at its previous value.
                    GlobalData.LastHeartBeat = DateTime.Now;
                    GlobalData.LastHeartBeatResponseStatus = HttpStatusCode.Accepted;
                    return true;
                }
                else
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // On 401 the held token is dropped. Whatever CheckToken does with a null
                        // CurrentToken then governs the next call.
                        CurrentToken = null;
                    }

                    _logger.LogError($"SendHeartBeat: {response.StatusCode} Content: {response.Content}");
                    // The real status is stored before the 404 check, so even when the gateway
                    // case throws, GlobalData already holds the 404.
                    GlobalData.LastHeartBeatResponseStatus = response.StatusCode;
                    if (response?.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    return false;
                }
            }
            else
            {
                // A failed token check sends nothing and records Unauthorized, so readers of
                // LastHeartBeatResponseStatus see the same value as for a real 401 reply.
                GlobalData.LastHeartBeatResponseStatus = HttpStatusCode.Unauthorized;
                return false;
            }
        }
    }
}
