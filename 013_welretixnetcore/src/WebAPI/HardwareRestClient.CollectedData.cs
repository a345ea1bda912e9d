/*
 * Pushes collected device data to a REST server and pulls a few server-side views back, each
 * method making one authenticated call through the shared _client. Every method first awaits
 * CheckToken and only then reads CurrentToken.Token into a Bearer header; when the check fails the
 * method returns false or null without sending anything. Bodies are DTOs serialized with Json.NET,
 * and several methods first stamp GlobalData.DeviceId into them or into the query string.
 * Exceptions from ExecuteAsync are logged and turned into false or null. In most senders a 404
 * reply is instead rethrown as a bare Exception when GlobalData marks the device as an activated
 * gateway (or, for three of them, as any gateway), so callers must be ready for that exception.
 */
using System.Net;
using RestSharp;
using welreTix.netcore.Data;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
using welreTix.timetracking.Lib.Data;
using GatewayReport = welreTix.timetracking.Lib.Data.GatewayReport;

namespace welreTix.netcore.WebAPI
{
    public partial class HardwareRestClient
    {
        /// <summary>
        /// Posts the folder list to ReNewImageFilesFolders and counts only 202 Accepted as success,
        /// so a 200 reply still yields false.
        /// </summary>
        public async Task<bool> ReNewGatewayFolders (List<DeviceImageFilesFolderDto> foldersDto)
        {
            // When CheckToken returns false the request is never built and the method falls
            // through to the final return false.
            if (await CheckToken("ReNewGatewayFolders"))
            {
                // Declared before the try so the status checks after the catch can read it; the
                // only path that leaves the try without assigning it returns from the catch.
                RestResponse? response = null;

                var request = new RestRequest($"api/device/ReNewImageFilesFolders", Method.Post);
                // The list is serialized with Json.NET before being attached, so Json.NET's
                // handling of the DTO types decides the body's shape.
                request.AddJsonBody(JsonConvert.SerializeObject(foldersDto));
                // The header reads CurrentToken only after CheckToken has completed, so it carries
                // whatever token that check left in place.
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;

                try
                {
                    // Only exceptions from the call itself are caught here; the reply code is
                    // judged after the try, which is why the 404 exception below reaches the
                    // caller.
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    // Unlike its sibling methods, this one logs the full exception text, stack
                    // trace included, not just the message.
                    _logger.LogError("ReNewGatewayFolders Error:" + ex.ToString());
                    return false;
                }

                // Logged before branching so every reply code, failures included, shows up at
                // information level.
                _logger.LogInformation("ReNewGatewayFolders StatusCode:" + response.StatusCode.ToString());

                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                else if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    // A 404 while IsGatewayActivated is true is escalated as a plain Exception
                    // instead of becoming false; the same 404 with the flag false just returns
                    // false.
                    throw new Exception();
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Same flow as the folder renewal, but for individual files against ReNewImageFiles: 202
        /// Accepted means true, and a transport exception is logged by message and gives false.
        /// </summary>
        public async Task<bool> ReNewImageFiles (List<DeviceImageFilesDto> filesToRenew)
        {
            if (await CheckToken("ReNewImageFiles"))
            {
                RestResponse? response = null;

                var request = new RestRequest($"api/device/ReNewImageFiles", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(filesToRenew));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("ReNewImageFiles Error:" + ex.Message);
                    return false;
                }
                // No reply code is logged in this method; any code other than 202, apart from the
                // escalated 404, yields false.
                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                else if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Posts one update-status record and treats 200 OK, not 202, as success.
        /// </summary>
        public async Task<bool> InsertIntelUpdateStatus(IntelUpdateStatusDto statusDto)
        {
            if (await CheckToken("InsertIntelUpdateStatus"))
            {
                // Only an exact empty string is turned into null, so the field goes out as JSON
                // null; whitespace or an existing null passes through unchanged. This happens only
                // after a successful token check.
                if(statusDto.IntelUpdateJson == string.Empty)
                {
                    statusDto.IntelUpdateJson = null;
                }

                RestResponse? response = null;

                var request = new RestRequest($"api/device/InsertIntelUpdateStatus", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(statusDto));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("InsertIntelUpdateStatus Error:" + ex.Message);
                    return false;
                }

                // Success here is 200 OK; a 202 or any other code except the escalated 404 returns
                // false.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Posts available-update and BIOS data for this device after the same empty-to-null
        /// normalization as the Intel status, with 200 OK as success.
        /// </summary>
        public async Task<bool> InsertDeviceUpdateStatus(DeviceUpdateStatusDto statusDto)
        {
            if (await CheckToken("InsertDeviceUpdateStatus"))
            {
                if(statusDto.AvailableUpdatesJson == string.Empty)
                {
                    statusDto.AvailableUpdatesJson = null;
                }

                // Whatever DeviceId the caller set is overwritten, so the server always receives
                // this machine's id.
                statusDto.DeviceId = GlobalData.DeviceId;

                RestResponse? response = null;

                var request = new RestRequest($"api/device/InsertDeviceUpdateStatus", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(statusDto));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;

                // The debug dump runs after normalization and serialization, so it shows the
                // values actually sent, with AvailableUpdatesJson possibly already null.
                _logger.LogDebug($"InsertIntelUpdateStatus: dto\n{statusDto.DeviceId}\n{statusDto.AvailableUpdatesJson}\n{statusDto.CurrentBIOSSettings}\n{statusDto.LastUpdated}");

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("InsertIntelUpdateStatus Error:" + ex.Message);
                    return false;
                }

                // The reply code is logged before branching; 200 OK is the only success.
                _logger.LogInformation("InsertIntelUpdateStatus: " + response.StatusCode.ToString());

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                } 
                else if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Desk counterpart of the device update status: an empty UpdateJson becomes null, DeviceId
        /// is forced to GlobalData.DeviceId, and 200 OK means true.
        /// </summary>
        public async Task<bool> InsertDeskUpdateStatus(DeskUpdateStatusDto statusDto)
        {
            if (await CheckToken("InsertDeskUpdateStatus"))
            {
                if(statusDto.UpdateJson == string.Empty)
                {
                    statusDto.UpdateJson = null;
                }

                statusDto.DeviceId = GlobalData.DeviceId;

                RestResponse? response = null;

                var request = new RestRequest($"api/device/InsertDeskUpdateStatus", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(statusDto));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("InsertDeskUpdateStatus Error:" + ex.Message);
                    return false;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Posts the changed adapter list and counts only 202 Accepted; an empty list is still
        /// sent, as an empty JSON array.
        /// </summary>
        public async Task<bool> UpdateAdapters(List<AdapterDto> adaptersChange)
        {
            if (await CheckToken("UpdateAdapters"))
            {
                RestResponse? response = null;

                var request = new RestRequest($"api/device/UpdateAdapters", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(adaptersChange));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateAdapters Error:" + ex.Message);
                    return false;
                }

                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                else if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Sends local user names to the InsertOrUdpateDeviceNames endpoint, whose path differs
        /// from the method name; 202 Accepted means true.
        /// </summary>
        public async Task<bool> UpdateDeviceLocalUsers(List<UserNameDto> localUsers)
        {
            if (await CheckToken("UpdateDeviceLocalUsers"))
            {
                RestResponse? response = null;

                var request = new RestRequest($"api/device/InsertOrUdpateDeviceNames", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(localUsers));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateDeviceLocalUsers Error:" + ex.Message);
                    return false;
                }

                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                else if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Fetches stored change info for this device with a GET that has no body; the device is
        /// named only by the deviceId query parameter.
        /// </summary>
        public async Task<OldDeviceChangeInfoDto?> GetOldDeviceChangeInfoDto()
        {
            if (await CheckToken("GetOldDeviceChangeInfoDto"))
            {
                // GlobalData.DeviceId is concatenated into the URL text rather than added as a
                // request parameter, so its string form goes out exactly as written.
                var request = new RestRequest($"api/device/GetOldDeviceChangeInfoDto" +
                    $"?deviceId=" + GlobalData.DeviceId, Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;

                // The call and the deserialization share one try, so a malformed body is logged
                // and yields null just like a transport error.
                try
                {
                    RestResponse response = await _client.ExecuteAsync(request);
                    // A 200 with an empty or whitespace body also gives null, so null covers no
                    // data, a non-200 reply and a failure alike; the result alone cannot tell them
                    // apart.
                    if (response.StatusCode == HttpStatusCode.OK && !string.IsNullOrWhiteSpace(response.Content))
                    {
                        return JsonConvert.DeserializeObject<OldDeviceChangeInfoDto>(response.Content);
                    }

                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetOldDeviceChangeInfoDto Error:" + ex.Message);
                    return null;
                }
            }

            // This is the only method here that logs a failed token check; the others return
            // without logging.
            _logger.LogError("GetOldDeviceChangeInfoDto Error: CheckToken failed.");
            return null;
        }

        /// <summary>
        /// The gateway's slave devices with their idioms.
        /// </summary>
        public async Task<List<GatewayReport>?> GetSlavesWithIdioms()
        {
            // A POST with no body: the device is identified only by the deviceId query parameter,
            // and the reply is read only on 200 OK.
            if (await CheckToken("GetSlavesWithIdioms"))
            {
                var request = new RestRequest($"api/gateway/GetSlavesWithIdioms" +
                    $"?deviceId=" + GlobalData.DeviceId, Method.Post);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");

                try
                {
                    // Deserialization runs inside the same try, so bad JSON ends in the logged
                    // catch and null; a 200 whose body is JSON null also returns null.
                    RestResponse response = await _client.ExecuteAsync(request);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var result = JsonConvert.DeserializeObject<List<GatewayReport>>(response.Content);
                        return result;
                    }

                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateServices Error:" + ex.Message);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Sends the new addresses of the gateway's slave devices; true when the server took them.
        /// </summary>
        public async Task<bool> UpdateSlaves(List<SlaveDeviceDto> slaves)
        {
            // Success is RestSharp's IsSuccessful, so any 2xx reply to a completed request counts,
            // and no reply code, 404 included, is escalated.
            if (await CheckToken("UpdateSlaves"))
            {
                // The device id travels in the query string while the slave list forms the JSON
                // body.
                var request = new RestRequest("api/gateway/UpdateSlaves?deviceId=" + GlobalData.DeviceId, Method.Post);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddJsonBody(JsonConvert.SerializeObject(slaves));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    RestResponse response = await _client.ExecuteAsync(request);
                    return response.IsSuccessful;
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateSlaves Error:" + ex.Message);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Posts adapter reports to the report API; 202 Accepted is success.
        /// </summary>
        public async Task<bool> AddNewAdaptersReports(List<AdapterReportDto> reportsDto)
        {
            if (await CheckToken("AddNewAdaptersReports"))
            {
                RestResponse? response = null;

                var request = new RestRequest($"api/report/InsertAdapterReports", Method.Post);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddJsonBody(JsonConvert.SerializeObject(reportsDto));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("AddNewAdaptersReports Error:" + ex.Message);
                    return false;
                }

                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                else if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    // The 404 escalation here is wider than in the device calls. It fires for an
                    // activated gateway or for any device flagged IsGateway, so IsGateway true
                    // with IsGatewayActivated false still throws.
                    if (GlobalData.IsGatewayActivated || GlobalData.IsGateway)
                    {
                        throw new Exception();
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Registers new services with the Availability API, with the same 202 success rule and the
        /// same widened 404 escalation as the adapter reports.
        /// </summary>
        public async Task<bool> InsertNewServices(List<ServiceDto> services)
        {
            if (await CheckToken("InsertNewServices"))
            {
                RestResponse? response = null;

                var request = new RestRequest($"api/Availability/AddServices", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(services));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateDeviceName Error:" + ex.Message);
                    return false;
                }

                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                else if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    if (GlobalData.IsGatewayActivated || GlobalData.IsGateway)
                    {
                        throw new Exception();
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Stamps every history item with GlobalData.DeviceId, then posts the list; 202 Accepted is
        /// success and the reply code is logged.
        /// </summary>
        public async Task<bool> InsertDeviceChangeHistory(List<DeviceChangeHistoryItem> changes)
        {
            if (await CheckToken("InsertDeviceChangeHistory"))
            {
                // The loop writes into the caller's items, so they keep the new DeviceId
                // afterwards; changes must not be null, or the loop throws before any request is
                // made.
                foreach(DeviceChangeHistoryItem change in changes)
                {
                    change.DeviceId = GlobalData.DeviceId;
                }

                RestResponse? response = null;

                var request = new RestRequest($"api/Device/InsertDeviceChangeHistory", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(changes));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("InsertDeviceChangeHistory Error:" + ex.Message);
                    return false;
                }

                _logger.LogInformation("InsertDeviceChangeHistory StatusCode: " + response.StatusCode.ToString());

                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                else if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Posts service statuses and, on 200 OK, returns the list the server answers with; null
        /// covers transport errors, unparsable bodies and other codes.
        /// </summary>
        public async Task<List<ServiceDto>?> UpdateServices(List<ServiceDto> service)
        {
            if (await CheckToken("UpdateServices"))
            {
                RestResponse? response = null;

                var request = new RestRequest($"api/Availability/UpdateServiceStatus", Method.Post);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddJsonBody(JsonConvert.SerializeObject(service));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateServices Error:" + ex.Message);
                    return null;
                }

                // Parsing gets its own try because the transport try has already closed; a parse
                // failure is logged and gives null rather than propagating.
                if(response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        // A 200 whose body is JSON null also returns null, which looks the same to
                        // the caller as a failure.
                        return JsonConvert.DeserializeObject<List<ServiceDto>>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("UpdateServices Error:" + ex.Message);
                        return null;
                    }
                }
                else
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        // Same widened 404 rule as InsertNewServices: an activated gateway or an
                        // IsGateway flag makes the 404 throw.
                        if (GlobalData.IsGatewayActivated || GlobalData.IsGateway)
                        {
                            throw new Exception();
                        }
                    }
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Sends the device's warn limits and returns the list the server answers with on 200 OK,
        /// or null on any failure.
        /// </summary>
        public async Task<List<WarnLimitsDto>?> InsertAvailableWarnlimits(List<WarnLimitsDto> limits)
        {
            if (await CheckToken("InsertAvailableWarnlimits"))
            {
                RestResponse? response = null;

                var request = new RestRequest($"api/device/InsertWarnlimitsForDevice", Method.Post);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddJsonBody(JsonConvert.SerializeObject(limits));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("InsertAvailableWarnlimits Error:" + ex.Message);
                    return null;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<List<WarnLimitsDto>>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("InsertAvailableWarnlimits Error:" + ex.Message);
                        return null;
                    }
                }
                else
                {
                    // The 404 escalation here checks only IsGatewayActivated, unlike the service
                    // calls.
                    if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps each USB record to the upload DTO and posts the whole list, with 200 OK as success;
        /// an empty input still posts an empty array.
        /// </summary>
        public async Task<bool> InsertUsbDataList(List<USBDeviceInfo> usbData)
        {
            if (await CheckToken("InsertUsbDataList"))
            {
                // Parse data to dto
                List<UsbDeviceDataDto> dtoData = new List<UsbDeviceDataDto>();
                foreach (USBDeviceInfo item in usbData)
                {
                    // Manufacturer is filled from ProviderName and Connected is hard-set to true
                    // for each entry, so this call reports every listed device as present.
                    UsbDeviceDataDto dto = new UsbDeviceDataDto
                    {
                        DeviceId = GlobalData.DeviceId,
                        Name = item.Name,
                        Description = item.Description,
                        UsbDeviceID = item.UsbDeviceID,
                        Manufacturer = item.ProviderName,
                        DeviceClass = item.DeviceClass,
                        Connected = true,
                        WatchDevice = item.WatchDevice
                    };
                    dtoData.Add(dto);
                }

                RestResponse? response = null;

                var request = new RestRequest($"api/device/InsertDeviceUsbData", Method.Post);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddJsonBody(JsonConvert.SerializeObject(dtoData));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("InsertUsbDataList Error:" + ex.Message);
                    return false;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else
                {
                    if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Posts one initial event-log record and returns the server's version of it from a 200
        /// reply; every failure path returns null, so callers must check for it.
        /// </summary>
        public async Task<EventLogDataDto> InsertAvailableEventlog(EventLogDataDto dto)
        {
            if (await CheckToken("InsertAvailableEventlog"))
            {
                RestResponse? response = null;

                var request = new RestRequest($"api/device/InsertInitialEventLogData", Method.Post);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddJsonBody(JsonConvert.SerializeObject(dto));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("InsertAvailableEventlog Error:" + ex.Message);
                    return null;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<EventLogDataDto>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("InsertAvailableEventlog Error:" + ex.Message);
                        return null;
                    }
                }
                else
                {
                    if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Batch form posting to InsertInitialEventLogDatas. The reply body is ignored and only 202
        /// Accepted gives true, while the single-record form expects 200.
        /// </summary>
        public async Task<bool> InsertAvailableEventlogs(IEnumerable<EventLogDataDto> dtos)
        {
            if (await CheckToken("InsertAvailableEventlogs"))
            {
                RestResponse? response = null;

                var request = new RestRequest($"api/device/InsertInitialEventLogDatas", Method.Post);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddJsonBody(JsonConvert.SerializeObject(dtos));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("InsertAvailableEventlogs Error:" + ex.Message);
                    return false;
                }

                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    try
                    {
                        return true;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("InsertAvailableEventlogs Error:" + ex.Message);
                        return false;
                    }
                }
                else
                {
                    if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    return false;
                }
            }
            return false;
        }

        public async Task<bool> UpdateDeviceName(string name)
        {
            if (await CheckToken("UpdateDeviceName"))
            {
                // The DTO is built from GlobalData outside the try, so only the name comes from
                // the argument, and an exception while reading GlobalData propagates to the
                // caller.
                var request = new RestRequest($"api/device/UpdateDeviceName", Method.Post);
                var dto = new DeviceDto
                {
                    DeviceId = GlobalData.DeviceId,
                    SerialNumber = GlobalData.CurrentDeviceData.SerialNumber,
                    Name = name
                };
                request.AddJsonBody(JsonConvert.SerializeObject(dto));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;

                try
                {
                    var response = await _client.ExecuteAsync(request);
                    // Every non-200 reply, 404 included, just returns false; this call never
                    // escalates.
                    if(response.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateDeviceName Error:" + ex.Message);
                    return false;
                }
            }
            return false;
        }
    }
}
