/*
 * Sends device inventory and settings to a REST backend and reads per-device limits and lists
 * back, as part of the HardwareRestClient partial class. Each method first awaits CheckToken; if
 * it returns false, nothing is sent and the method returns false or null. Otherwise it builds a
 * RestRequest, attaches a Bearer header from CurrentToken, runs it through the shared _client and
 * maps the status code to a bool, a deserialized DTO or null. Several methods take the device id
 * from GlobalData instead of a parameter. Several also throw, rather than return failure, when the
 * server answers 404 while GlobalData.IsGatewayActivated is set, so callers must handle an
 * exception as well as a false or null result.
 */
using welreTix.timetracking;

using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.Enum;

using welreTix.netcore.WebAPI;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using RestSharp;

using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.WebAPI
{
    public partial class HardwareRestClient
    {
        /// <summary>
        /// Posts the wake-on-LAN DTO as JSON and returns true only on 200; any other status, and
        /// any exception (which is logged), gives false.
        /// </summary>
        public async Task<bool> UpdateDeviceWakeOnLan(WakeOnLanUpdateDto wolDto)
        {
            // When the token check fails the method returns false at the end without sending
            // anything.
            if (await CheckToken("UpdateDeviceWakeOnLan"))
            {
                var request = new RestRequest($"api/device/UpdateDeviceWakeOnLan", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(wolDto));
                // The header is built after CheckToken has returned true, so it carries whatever
                // token CurrentToken holds at that moment.
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;
                try
                {
                    var response = await _client.ExecuteAsync(request);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError($"UpdateDeviceWakeOnLan Error:{ex.Message}");
                    return false;
                }
                return false;
            }

            return false;
        }

        /// <summary>
        /// Reports the OS name and version for the device identified by GlobalData.DeviceId;
        /// success is 200 only.
        /// </summary>
        public async Task<bool> UpdateDeviceOsVersion(string version, string name)
        {
            if (await CheckToken("UpdateDeviceOsVersion"))
            {
                var request = new RestRequest($"api/device/UpdateDeviceOsVersion", Method.Post);
                // Only DeviceId, OsVersion and OperatingSystem are set on the DeviceDto; its other
                // members keep their defaults in the JSON.
                request.AddJsonBody(JsonConvert.SerializeObject(new DeviceDto()
                {
                    DeviceId = GlobalData.DeviceId,
                    OsVersion = version,
                    OperatingSystem = name
                }));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;

                // The response is declared outside the try so that the status checks run after it;
                // only exceptions from ExecuteAsync are caught, so the throw below reaches the
                // caller.
                RestResponse? response = null;

                try
                {
                    response = await _client.ExecuteAsync(request);                    
                }
                catch (Exception ex)
                {
                    _logger.LogError($"UpdateDeviceOsVersion Error:{ex.Message}");
                    return false;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    // A 404 while the gateway is active throws a plain Exception instead of
                    // returning false; a 404 without the gateway falls through to false.
                    throw new Exception();
                }
            }

            return false;
        }

        /// <summary>
        /// Posts a reseller mapping and returns the mapping the server sends back on 200, or null
        /// for any other status, an exception or a failed token check.
        /// </summary>
        public async Task<BaseDeviceResellerMappingDto?> UpdateDeviceMapping(BaseDeviceResellerMappingDto mappingDto)
        {
            if (await CheckToken("UpdateDeviceMapping"))
            {
                var request = new RestRequest($"api/device/UpdateDeviceMapping", Method.Post);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddJsonBody(JsonConvert.SerializeObject(mappingDto));
                request.RequestFormat = DataFormat.Json;
                try
                {

                    var response = await _client.ExecuteAsync(request);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // Deserialization runs inside the try, so malformed JSON is caught below
                        // and gives null.
                        return JsonConvert.DeserializeObject<BaseDeviceResellerMappingDto>(response.Content);
                    }
                    else
                    {
                        // Non-200 answers are logged with their status name before returning null.
                        _logger.LogError($"UpdateDeviceMapping StatusCode: {response.StatusCode.ToString()}");
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError($"UpdateDeviceOsVersion Error:{ex.Message}");
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Posts process-monitoring data; true on 200, false otherwise, with the non-200 status or
        /// the exception message logged.
        /// </summary>
        public async Task<bool> InsertOrUpdateProcessMonitoring(ProcessMonitoringDto pmDto)
        {
            if (await CheckToken("InsertOrUpdateProcessMonitoring"))
            {
                var request = new RestRequest($"api/device/InsertOrUpdateProcessMonitoring", Method.Post);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddJsonBody(JsonConvert.SerializeObject(pmDto));
                request.RequestFormat = DataFormat.Json;
                try {

                    var response = await _client.ExecuteAsync(request);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                    else
                    {
                        _logger.LogError($"InsertOrUpdateProcessMonitoring StatusCode: {response.StatusCode.ToString()}");
                        return false;
                    }
                }
                catch (Exception ex) 
                {
                    _logger.LogError($"InsertOrUpdateProcessMonitoring Error:{ex.Message}");
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Sends the architecture value together with the device id; no other DeviceDto members are
        /// set.
        /// </summary>
        public async Task<bool> UpdateSystemArchitecture(ArchitectureEnum arch)
        {
            if (await CheckToken("UpdateSystemArchitecture"))
            {
                var request = new RestRequest("api/device/UpdateSystemArchitecture", Method.Post);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                // The DeviceId sent here is GlobalData.DeviceId. Only a 202 Accepted counts as
                // success; a 200 returns false.
                request.AddJsonBody(JsonConvert.SerializeObject(new DeviceDto() { DeviceId = GlobalData.DeviceId, Architecture = arch}));
                request.RequestFormat = DataFormat.Json;
                try
                {
                    var response = await _client.ExecuteAsync(request);
                    if (response.StatusCode == HttpStatusCode.Accepted)
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    _logger.LogError($"UpdateSystemArchitecture Error: {ex.Message}");
                    return false;
                }

            }
            return false;
        }

        /// <summary>
        /// Reads the warning limits from the same route as GetWarnLimitsForDevice, but keeps
        /// everything in one try, never throws on 404 and does not log a timestamp.
        /// </summary>
        public async Task<List<WarnLimitsDto>?> GetLimitsForDevice()
        {
            if (await CheckToken("GetLimitsForDevice"))
            {
                // The device id travels in the query string, formatted with its ToString.
                var request = new RestRequest($"api/device/GetWarnLimitsForDevice?deviceId={GlobalData.DeviceId.ToString()}", Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                try
                {
                    var response = await _client.ExecuteAsync(request);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<List<WarnLimitsDto>>(response.Content);
                    }
                    else if (response.StatusCode == HttpStatusCode.NoContent)
                    {
                        // A 204 yields an empty list, so callers can tell "no limits configured"
                        // (empty) from a failed call (null).
                        return new List<WarnLimitsDto>();
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError($"GetMatchingDevice Error:{ex.Message}");
                    return null;
                }
                
            }
            return null;
        }


        /// <summary>
        /// Posts the bulk-device filter to the GetNotAssignedDevice route and returns the device
        /// list on 200.
        /// </summary>
        internal async Task<List<DeviceDto>?> GetBulkMatchingDevices(BulkDeviceDto bulkDeviceDto)
        {
            if (await CheckToken("GetBulkMatchingDevices"))
            {
                var requestMatching = new RestRequest($"api/device/GetNotAssignedDevice", Method.Post);
                requestMatching.AddJsonBody(JsonConvert.SerializeObject(bulkDeviceDto));
                requestMatching.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                requestMatching.RequestFormat = DataFormat.Json;

                try 
                { 
                    var response = await _client.ExecuteAsync(requestMatching);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        
                        return JsonConvert.DeserializeObject<List<DeviceDto>>(response.Content);
                    }
                    // Any status other than 200, including 204, gives null, exactly as a transport
                    // error does.
                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError($"GetMatchingDevice Error:{ex.Message}");
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Fetches the device's warning limits: a list on 200, an empty list on 204, null on other
        /// statuses or errors, and an exception on 404 while the gateway is active.
        /// </summary>
        public async Task<List<WarnLimitsDto>?> GetWarnLimitsForDevice()
        {
            if (await CheckToken("GetWarnLimitsForDevice"))
            {

                var request = new RestRequest($"api/device/GetWarnLimitsForDevice?deviceId={GlobalData.DeviceId.ToString()}", Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");

                // Kept outside the try so that only transport exceptions are swallowed here; the
                // status branches below run afterwards.
                RestResponse response = null;
                try
                {
                    response = await _client.ExecuteAsync(request);                   
                }catch (Exception ex)
                {
                    _logger.LogError($"GetWarnLimitsForDevice Error:{ex.Message}");
                    return null;
                }
                
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try {
                        // Each successful fetch logs its time with a "#LIMITS:" tag, passing the
                        // time as a structured log property rather than formatting it into the
                        // text.
                        var time = DateTimeOffset.Now;
                        _logger.LogInformation("#LIMITS: GetWarnLimitsForDevice {time}", time);
                        // Parsing has its own try, so a body that fails to deserialize gives null
                        // instead of propagating.
                        return JsonConvert.DeserializeObject<List<WarnLimitsDto>>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError($"GetWarnLimitsForDevice Error:{ex.Message}");
                        return null;
                    }
                }
                else if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    return new List<WarnLimitsDto>();
                }
                else if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    // A 404 through the gateway throws, unlike GetLimitsForDevice, which returns
                    // null for it.
                    throw new Exception();
                }
                return null;
            }

            return null;
        }

        /// <summary>
        /// Assigns the device to the customer and reseller held in GlobalData; returns true only
        /// when the server accepts the request.
        /// </summary>
        internal async Task<bool> SetDeviceResseller()
        {
            if (await CheckToken("SetDeviceResseller"))
            {
                // All three ids come from GlobalData, so they must be populated before this call
                // for the body to carry meaningful values.
                var reseller = new Reseller()
                {
                    DeviceId = GlobalData.DeviceId,
                    CustomerId = GlobalData.CustomerId,
                    ResellerId = GlobalData.ResellerId
                };

                // The device id is passed to the route as the deviceId query key.
                // Success is only 202 Accepted.
                var request = new RestRequest($"api/device/SetOrUpdateDeviceReseller?deviceId={GlobalData.DeviceId.ToString()}", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(reseller));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;
                try
                {
                    var response = await _client.ExecuteAsync(request);

                    if (response.StatusCode == HttpStatusCode.Accepted)
                    {
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    _logger.LogError($"UpdateWarnLimits Error:{ex.Message}");
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Sends the Windows Update inventory, checking the argument before the token so a null
        /// argument only logs a warning and returns false without any token work.
        /// </summary>
        internal async Task<bool> UpdateDeviceWindowsUpdateInfo(DeviceWindowsUpdateInfo updateInfo)
        {
            if (updateInfo == null)
            {
                _logger.LogWarning("UpdateDeviceWindowsUpdateInfo: UpdateInfo is null.");
                return false;
            }

            try
            {
                // ConfigureAwait(false) lets the continuation run without the captured
                // synchronization context; the same applies to ExecuteAsync below.
                if (!await CheckToken("UpdateDeviceWindowsUpdateInfo").ConfigureAwait(false))
                {
                    _logger.LogWarning("UpdateDeviceWindowsUpdateInfo: Token validation failed.");
                    return false;
                }

                RestRequest request = new RestRequest("api/device/InsertOrUpdateDeviceWindowsUpdates", Method.Post);
                // The object is passed directly, so RestSharp's own serializer produces the JSON,
                // whereas the other methods here serialize with Newtonsoft first.
                request.AddJsonBody(updateInfo);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");

                RestResponse response = await _client.ExecuteAsync(request).ConfigureAwait(false);

                // A null response is treated as a failed sync and logged rather than dereferenced.
                if (response is null)
                {
                    _logger.LogWarning("UpdateDeviceWindowsUpdateInfo: No HTTP response received.");
                    return false;
                }

                // The status is cast to int so the log shows the numeric code, for example 404
                // rather than NotFound, along with RestSharp's transport status and error text.
                _logger.LogInformation(
                    "UpdateDeviceWindowsUpdateInfo: HTTP={StatusCode}, ResponseStatus={ResponseStatus}, ErrorMessage={ErrorMessage}",
                    (int)response.StatusCode,
                    response.ResponseStatus,
                    response.ErrorMessage);

                // Any 2xx counts: HttpStatusCode.Ambiguous is 300, so 200, 202 and 204 succeed
                // while 300 and above fail; ResponseStatus must also be Completed, which rules out
                // transport failures.
                if (response.ResponseStatus == ResponseStatus.Completed && response.StatusCode >= HttpStatusCode.OK && response.StatusCode < HttpStatusCode.Ambiguous)
                {
                    _logger.LogInformation("UpdateDeviceWindowsUpdateInfo: Inventory synchronized successfully.");
                    return true;
                }

                _logger.LogWarning(
                    "UpdateDeviceWindowsUpdateInfo: Inventory synchronization not acknowledged. HTTP={StatusCode}, ResponseStatus={ResponseStatus}",
                    (int)response.StatusCode,
                    response.ResponseStatus);

                // After the warning is logged, a 404 through the gateway becomes an
                // InvalidOperationException, thrown inside the try.
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new InvalidOperationException("Windows Update inventory endpoint not found via gateway.");
                }

                return false;
            }
            catch (InvalidOperationException) when (GlobalData.IsGatewayActivated)
            {
                // The filter rethrows InvalidOperationException only while the gateway is active,
                // which lets the 404 exception above escape; with the gateway off such an
                // exception reaches the general catch and gives false.
                throw;
            }
            catch (Exception ex)
            {
                // The exception object itself is logged, so the stack trace is kept, and the call
                // reports false.
                _logger.LogError(ex, "UpdateDeviceWindowsUpdateInfo: Request failed.");
                return false;
            }
        }

        /// <summary>
        /// Reads the list of blacklisted Windows updates; ct is passed only to ExecuteAsync, making
        /// this the one method here whose request can be cancelled.
        /// </summary>
        internal async Task<List<WindowsUpdateData>?> GetDeviceUpdateInfoBlacklist(CancellationToken ct = new CancellationToken())
        {
            if (await CheckToken("GetDeviceUpdateInfoBlacklist"))
            {
                // Declared before the try so the status handling below runs outside it and only
                // transport exceptions become null.
                RestResponse response = null;
                var request = new RestRequest($"api/device/GetDeviceUpdateInfoBlacklist", Method.Get);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;

                try
                {
                    // Exceptions from the request, logged in full with their ToString, return
                    // null.
                    response = await _client.ExecuteAsync(request, ct);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetDeviceUpdateInfoBlacklist Error:" + ex);
                    return null;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The raw response body is logged before parsing.
                    _logger.LogInformation("GetDeviceUpdateInfoBlacklist " + response.Content);
                    try
                    {
                        return JsonConvert.DeserializeObject<List<WindowsUpdateData>>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetDeviceUpdateInfoBlacklist jsonparse ex :" + ex.Message);
                        return null;
                    }
                }
                else if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    // A 204 is logged at error level but still returns an empty list, keeping "no
                    // blacklist" apart from the null of a failure.
                    _logger.LogError("GetDeviceUpdateInfoBlacklist NoContent");
                    return new List<WindowsUpdateData>();
                }
                else
                {
                    _logger.LogError("GetDeviceUpdateInfoBlacklist " + response.StatusCode);
                    // Inside the else branch, only a 404 while the gateway is active throws; every
                    // other status returns null after the status is logged.
                    if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Posts the Windows optional-features data; true on 200, false on other statuses or
        /// exceptions, and an exception on 404 through the gateway.
        /// </summary>
        internal async Task<bool> UpdateDeviceOptionalFeatures(DeviceWindowsOptionalFeaturesDto ofData)
        {
            if (await CheckToken("UpdateDeviceOptionalFeatures"))
            {
                RestResponse response = null;
                var request = new RestRequest($"api/device/InsertOrUpdateDeviceOptionalFeatures", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(ofData));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError($"UpdateDeviceOptionalFeatures Error:{ex}");
                    return false;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Same flow as UpdateDeviceOptionalFeatures, but for app optional features and with its
        /// own route.
        /// </summary>
        internal async Task<bool> UpdateDeviceAppOptionalFeatures(DeviceWindowsOptionalAppFeaturesDto ofData)
        {
            if (await CheckToken("UpdateDeviceAppOptionalFeatures"))
            {
                RestResponse response = null;
                var request = new RestRequest($"api/device/InsertOrUpdateDeviceOptionalAppFeatures", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(ofData));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError($"UpdateDeviceAppOptionalFeatures Error:{ex}");
                    return false;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Inserts warning limits and returns the WarnLimitsDto the server sends back on 200, null
        /// on other statuses or errors, and throws on 404 through the gateway.
        /// </summary>
        public async Task<WarnLimitsDto?> UpdateWarnLimits(WarnLimitsDto warn)
        {
            if (await CheckToken("UpdateWarnLimits"))
            {
                RestResponse? response = null;
                // WarnlimitList is replaced with a new instance on the caller's own object before
                // serializing, so the caller sees the change and the payload carries that new
                // value.
                warn.WarnlimitList = new();
                var request = new RestRequest("api/device/InsertWarnLimits", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(warn));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError($"UpdateWarnLimits Error:{ex.Message}");
                    return null;
                }
                
                if (response.StatusCode == HttpStatusCode.OK)
                {

                    try
                    {
                        // A parse failure here is caught separately and turns into null.
                        return JsonConvert.DeserializeObject<WarnLimitsDto>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError($"UpdateWarnLimits Error:{ex.Message}");
                        return null;
                    }
                }
                else if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
                return null;
            }
            return null;
        }
        /// <summary>
        /// Posts a list of reports to the report route; both 200 and 202 count as success.
        /// </summary>
        public async Task<bool> InsertNewReports(List<ReportDto> report)
        {
            if (await CheckToken("InsertNewReports"))
            {
                RestResponse? response = null;
                var request = new RestRequest("api/report/SendReportList", Method.Post);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddJsonBody(JsonConvert.SerializeObject(report));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError($"InsertNewReports Error:{ex.Message}");
                    return false;
                }
                // Two success codes are accepted here, unlike the single-code checks in the other
                // methods.
                if (response.StatusCode == HttpStatusCode.Accepted || response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    // A 404 through the gateway throws; any other status returns false.
                    throw new Exception();
                }

                return false;
            }
            return false;
        }

        /// <summary>
        /// Registers a new bulk device and returns the DeviceDto the server sends back on 200, or
        /// null on any other status, an exception or a failed token check.
        /// </summary>
        internal async Task<DeviceDto?> AddNewBulkDevice(NewBulkDeviceDto newBulkDeviceDto)
        {
            if (await CheckToken("AddNewBulkDevice"))
            {
                var request = new RestRequest("api/device/AddNewBulkDevice", Method.Post);
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddJsonBody(JsonConvert.SerializeObject(newBulkDeviceDto));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    var response = await _client.ExecuteAsync(request);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // Deserialization is inside the try, so unreadable JSON is caught and
                        // gives null.
                        return JsonConvert.DeserializeObject<DeviceDto>(response.Content);
                    }

                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError($"InsertNewReports Error:{ex.Message}");
                    return null;
                }
            }
            return null;
        }
    }
}
