/*
 * Wraps the device, adapter, deployment, availability and licence endpoints of the backend in
 * async calls on the shared RestSharp client. Almost every method first awaits CheckToken and then
 * sends CurrentToken as a bearer header; AddDevice and GetAssignmentModel send no token. Every
 * method follows one shape: a transport exception is logged and becomes null or false, a 200 (or
 * 202 for some) body is deserialized with Newtonsoft.Json, and in most methods a 404 while
 * GlobalData marks the device as gateway throws a bare Exception. Results and failures are folded
 * into null, an empty list or false for callers to tell apart.
 */
using welreTix.netcore.Controller;
using welreTix.netcore.Data;
using welreTix.netcore.Data.ClientDto;
using welreTix.netcore.WebAPI;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace welreTix.netcore.WebAPI
{
    public partial class HardwareRestClient
    {
        /// <summary>
        /// Registers a new device without a bearer token and returns the device record from the
        /// server, or null when the call fails, the status is not 200 or the body cannot be parsed.
        /// </summary>
        public async Task<DeviceDto> AddDevice(NewDeviceDto device)
        {
            RestResponse response = null;

            // The hash is built from the serial numbers and the reseller, customer and mandant ids
            // and is stored on the DTO before it is serialized, so the server receives the hash
            // along with the same fields.
            device.AuthHash = SecurityController.GetSha512CompareString(device.SerialNumber, device.MotherboardSerial, device.ResellerId, device.CustomerId, device.MandantId);

            // This is the only POST in the file; the DTO is serialized to a JSON string here first
            // and then attached as the body.
            var restRequest = new RestRequest("api/device/AddNewDevice", Method.Post);
            restRequest.AddJsonBody(JsonConvert.SerializeObject(device));
            restRequest.RequestFormat = DataFormat.Json;

            try
            {
                // Any exception thrown while sending is caught below, so a network failure ends in
                // null and response stays unset only on that path.
                response = await _client.ExecuteAsync(restRequest);
            }
            catch (Exception ex)
            {
                _logger.LogError("AddDevice:" + ex, []);
                Console.WriteLine(ex.Message);
                return null;
            }
            // Only 200 counts as success; any other status, 201 included, falls through to the
            // logging and the null return.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                try
                {
                    return JsonConvert.DeserializeObject<DeviceDto>(response.Content);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    _logger.LogError("GetAdapters Error:" + ex.Message, []);
                    return null;
                }
            }

            Console.WriteLine("AddDevice StatusCode: " + response.StatusCode.ToString());
            _logger.LogError("AddDevice StatusCode: " + response.StatusCode.ToString(), []);
            // A 404 while the gateway is activated is raised as an exception rather than null, so
            // the caller can tell that case apart from an ordinary failure.
            if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
            {
                throw new Exception();
            }
                return null;
        }
        /// <summary>
        /// Fetches the devices to ping along with their adapters. Returns the parsed list on 200,
        /// an empty list on 204 and null on other statuses or errors. The deviceId argument is not
        /// placed in the request.
        /// </summary>
        public async Task<List<DeviceToPing>> GetPingDevicesWithAdapters(Guid deviceId)
        {
            // When CheckToken reports false the method skips the request and returns null at the
            // end.
            if (await CheckToken("GetPingDevicesWithAdapters"))
            {
                RestResponse response = null;

                var restRequest = new RestRequest($"api/device/GetPingDevicesWithAdapters");
                // CurrentToken is read after CheckToken has returned true, so the header carries
                // whatever token that check left in place.
                restRequest.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    response = await _client.ExecuteAsync(restRequest);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetAdapters Error:" + ex.Message, []);
                    return null;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<List<DeviceToPing>>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetAdapters Error:" + ex.Message, []);
                        return null;
                    }
                }

                _logger.LogInformation("GetPingDevicesWithAdapters: " + response.StatusCode.ToString());

                // A 204 means the server has nothing to ping, so callers get an empty list that
                // they can iterate, whereas null means the call failed.
                if (response.StatusCode == HttpStatusCode.NoContent)
                    return new List<DeviceToPing>();

                // Same gateway rule as in AddDevice: a 404 on an activated gateway is thrown
                // instead of turned into null.
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    throw new Exception();

                return null;
            }
            return null;
        }
        /// <summary>
        /// Fetches the list of adapter IP addresses for the customer set in GlobalData. Returns the
        /// list on 200, an empty list on 204 and null otherwise. The 200 body is parsed outside any
        /// try block, so a parse error reaches the caller.
        /// </summary>
        public async Task<List<string>> GetOtherIps()
        {
            if (await CheckToken("GetOtherIps"))
            {
                RestResponse response = null;

                // The customer id comes from global state rather than a parameter, so it must be
                // set before this is called.
                var restRequest = new RestRequest("api/device/GetAdaptersIps?customerId=" + GlobalData.CustomerId);
                restRequest.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    response = await _client.ExecuteAsync(restRequest);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetAdapters Error:" + ex.Message, []);
                    return null;
                }

                // Unlike most methods here, a 404 gets no special gateway handling and simply ends
                // in null.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<List<string>>(response.Content);
                }

                if (response.StatusCode == HttpStatusCode.NoContent)
                    return new List<string>();

                return null;
            }
            return null;
        }
        /// <summary>
        /// Reports to the availability endpoint whether the device is in range. Returns true only
        /// when the server answers 202 Accepted, and false on every other status, on a transport
        /// error or when the token check fails.
        /// </summary>
        public async Task<bool> UpdateHeartbeatDataIsInRange(Guid deviceId, bool isInRange)
        {
            if (await CheckToken("UpdateHeartbeatDataIsInRange"))
            {
                _logger.LogInformation("ISINRANGE: " + deviceId.ToString());

                RestResponse response = null;

                // Both values go in the query string; the bool is formatted by ToString as "True"
                // or "False".
                var restRequest = new RestRequest($"api/Availability/UpdateHeartbeatDataIsInRange?deviceId={deviceId.ToString()}&isInRange={isInRange}");
                restRequest.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    response = await _client.ExecuteAsync(restRequest);
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateHeartbeatDataIsInRange Error:" + ex.Message, []);
                    return false;
                }

                _logger.LogInformation("UpdateHeartbeatDataIsInRange StatusCode:" + response.StatusCode.ToString());

                // A 200 counts as failure here; the endpoint is expected to answer 202.
                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }

                return false;
            }
            return false;
        }
        /// <summary>
        /// Asks the server to check or assign a licence for the device that holds the token.
        /// Returns true only when the status is 200 and the body parses to JSON true.
        /// </summary>
        public async Task<bool> CheckOrSetDeviceLicense()
        {
            if (await CheckToken("CheckOrSetDeviceLicense"))
            {
                RestResponse response = null;

                var restRequest = new RestRequest($"api/device/CheckOrSetDeviceLicense");
                restRequest.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    response = await _client.ExecuteAsync(restRequest);
                }
                catch (Exception ex)
                {
                    _logger.LogError("CheckOrSetDeviceLicense Error:" + ex.Message, []);
                    return false;
                }

                _logger.LogInformation("CheckOrSetDeviceLicense StatusCode:" + response.StatusCode.ToString());

                // The && short-circuits, so the body is parsed only on 200. A 200 whose body
                // parses to false still gives false.
                if (response.StatusCode == HttpStatusCode.OK && JsonConvert.DeserializeObject<bool>(response.Content))
                {
                    return true;
                }

                return false;
            }
            return false;
        }
        /// <summary>
        /// Asks the server to apply all settings for the current device under the given company.
        /// Success follows the same rule as CheckOrSetDeviceLicense: status 200 and a JSON true
        /// body.
        /// </summary>
        public async Task<bool> ApplyAllSettingsForCurrentDevice(Guid companyId)
        {
            if (await CheckToken("ApplyAllSettingsForCurrentDevice"))
            {
                RestResponse response = null;

                var restRequest = new RestRequest($"api/device/ApplyAllSettingsForCurrentDevice?companyId={companyId.ToString()}");
                restRequest.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    response = await _client.ExecuteAsync(restRequest);
                }
                catch (Exception ex)
                {
                    _logger.LogError("ApplyAllSettingsForCurrentDevice Error:" + ex.Message, []);
                    return false;
                }

                _logger.LogInformation("ApplyAllSettingsForCurrentDevice StatusCode:" + response.StatusCode.ToString());

                // For example, a 200 with body "true" gives true, while a 200 with "false" or a
                // 202 with "true" both give false.
                if (response.StatusCode == HttpStatusCode.OK && JsonConvert.DeserializeObject<bool>(response.Content))
                {
                    return true;
                }

                return false;
            }
            return false;
        }
        /// <summary>
        /// Fetches the device's adapters with their last report. Returns the list on 200, and null
        /// on other statuses or parse errors.
        /// </summary>
        public async Task<List<AdapterDto>> GetAdapters(Guid deviceId)
        {
            if (await CheckToken("GetAdapters"))
            {
                RestResponse response = null;

                var restRequest = new RestRequest($"api/device/GetAdaptersWithLastReport?deviceId={deviceId.ToString()}");
                restRequest.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    response = await _client.ExecuteAsync(restRequest);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetAdapters Error:" + ex.Message, []);
                    return null;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<List<AdapterDto>>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetAdapters Error:" + ex.Message, []);
                        return null;
                    }
                }

                _logger.LogError("GetAdapters StatusCode: " + response.StatusCode.ToString());
                // The 404 rule is wider here than in the other methods: it throws when the device
                // is either an activated gateway or a gateway, not only when it is activated.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    if (GlobalData.IsGatewayActivated || GlobalData.IsGateway)
                    {
                        throw new Exception();
                    }
                }

                return null;
            }
            return null;
        }

        /// <summary>
        /// Checks the base device with the gateway endpoint and returns three states: true when the
        /// server confirms it, false when the server rejects the device's auth, and null for
        /// anything undecided (no token, transport error, other statuses).
        /// </summary>
        internal async Task<bool?> CheckDevice(Guid deviceId)
        {
            if (await CheckToken("CheckDevice"))
            {
                RestResponse response = null;

                var restRequest = new RestRequest($"api/gateway/CheckBaseDevice?deviceId={deviceId.ToString()}");
                restRequest.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    response = await _client.ExecuteAsync(restRequest);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetAdaptersWithoutReports Error:" + ex.Message, []);
                    return null;
                }

                // As a trace, 202 gives true, 204 gives null, and 400 gives false only when the
                // body contains the text checked below; 400 with any other body, 401 and all other
                // codes give null.
                switch (response.StatusCode)
                {
                    case HttpStatusCode.Accepted:
                        return true;
                    case HttpStatusCode.NoContent:
                        return null;
                    case HttpStatusCode.BadRequest:
                        {
                            // This substring match on the 400 body is the only way to get false,
                            // so a change in the server's error text would turn these answers into
                            // null.
                            if (response.Content.Contains("False device Auth"))
                                return false;
                            else
                                return null;
                        }
                    case HttpStatusCode.Unauthorized:
                        {
                            return null;
                        }
                    default: return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches the device's adapters from the plain GetAdapters endpoint, without the
        /// last-report data that GetAdapters in this class asks for. It handles statuses the same
        /// way, except that a 404 throws only when the gateway is activated.
        /// </summary>
        public async Task<List<AdapterDto>> GetAdaptersWithoutReports(Guid deviceId)
        {
            if (await CheckToken("GetAdaptersWithoutReports"))
            {
                RestResponse response = null;

                var restRequest = new RestRequest($"api/device/GetAdapters?deviceId={deviceId.ToString()}");
                restRequest.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    response = await _client.ExecuteAsync(restRequest);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetAdaptersWithoutReports Error:" + ex.Message, []);
                    return null;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<List<AdapterDto>>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetAdaptersWithoutReports Error:" + ex.Message, []);
                        return null;
                    }
                }

                _logger.LogError("GetAdaptersWithoutReports StatusCode: " + response.StatusCode.ToString());
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }

                return null;
            }
            return null;
        }
        /// <summary>
        /// Looks up the assignment model for a device serial with no bearer token. Returns the
        /// model on 200 and null otherwise. The serial is placed into the query string as given.
        /// </summary>
        public async Task<AssigmentModel> GetAssignmentModel(string deviceSerial)
        {
            var restRequest = new RestRequest($"api/device/GetAssigmentModel?serial={deviceSerial}");
            RestResponse response = null;

            try
            {
                response = await _client.ExecuteAsync(restRequest);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAssignmentModel Error:" + ex.Message, []);
                return null;
            }

            if (response.StatusCode == HttpStatusCode.OK)
            {
                // This parse sits outside any try block, so a malformed 200 body raises to the
                // caller instead of giving null.
                var model = JsonConvert.DeserializeObject<AssigmentModel>(response.Content);
                return model;
            }

            if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
            {
                throw new Exception();
            }

            return null;
        }
        /// <summary>
        /// Fetches deployment data for a device. The request and the parse both sit inside one try
        /// block, so a parse error also ends in null. A non-200 status gives null with no logging
        /// and no gateway exception.
        /// </summary>
        public async Task<DeploymentData> GetDeploymentDataById(Guid deviceId)
        {
            if (await CheckToken("GetDeploymentDataById"))
            {
                var restRequest = new RestRequest($"api/device/GetDeploymentDataById?deviceId={deviceId.ToString()}");
                restRequest.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    var response = await _client.ExecuteAsync(restRequest);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<DeploymentData>(response.Content);
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetDeploymentDataById Error:" + ex.Message, []);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Same pattern as GetDeploymentDataById, keyed by the deployment mapping type; the enum is
        /// sent by its name via ToString.
        /// </summary>
        public async Task<DeploymentDataDto> GetDeploymentDataByType(DeploymentMappingType deployType)
        {
            if (await CheckToken("GetDeploymentDataByType"))
            {
                var restRequest = new RestRequest($"api/device/GetDeploymentDataByType?type={deployType.ToString()}");
                restRequest.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    var response = await _client.ExecuteAsync(restRequest);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<DeploymentDataDto>(response.Content);
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetDeploymentDataByType Error:" + ex.Message, []);
                    return null;
                }
            }
            return null;
        }
        /// <summary>
        /// Same pattern, keyed by type and name; returns DeploymentData, not the DTO that
        /// GetDeploymentDataByType returns. The name is placed into the query string as given.
        /// </summary>
        public async Task<DeploymentData> GetDeploymentDataByTypeAndName(DeploymentMappingType deployType, string name)
        {
            if (await CheckToken("GetDeploymentDataByTypeAndName"))
            {
                var restRequest = new RestRequest($"api/device/GetDeploymentDataByTypeAndName?type={deployType.ToString()}&name={name}");
                restRequest.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    var response = await _client.ExecuteAsync(restRequest);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return JsonConvert.DeserializeObject<DeploymentData>(response.Content);
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetDeploymentDataByType Error:" + ex.Message, []);
                    return null;
                }
            }
            return null;
        }
        /// <summary>
        /// Fetches the deployment mappings for a device. Returns the list on 200, throws on a 404
        /// when the gateway is activated, and returns null otherwise.
        /// </summary>
        public async Task<List<DeploymentMappingDto>> GetDeploymentMappings(Guid deviceId)
        {
            if (await CheckToken("GetDeploymentMappings"))
            {
                RestResponse response = null;

                var restRequest = new RestRequest($"api/device/GetDeploymentMappings?deviceId={deviceId.ToString()}");
                restRequest.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    response = await _client.ExecuteAsync(restRequest);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetDeploymentMappings Error:" + ex.Message, []);
                    return null;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        var result = JsonConvert.DeserializeObject<List<DeploymentMappingDto>>(response.Content);
                        return result;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetDeploymentMappings Error:" + ex.Message, []);
                        return null;
                    }
                }
                else
                {
                    // This exception is thrown outside any try block, so it reaches the caller.
                    if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                }

                return null;
            }
            return null;
        }
        /// <summary>
        /// Fetches only the monitored deployment mappings. It is the one method here that reacts to
        /// 401 by dropping the cached token.
        /// </summary>
        public async Task<List<DeploymentMappingDto>> GetMonitoredDeploymentMappings(Guid deviceId)
        {
            if (await CheckToken("GetMonitoredDeploymentMappings"))
            {
                RestResponse response = null;

                var restRequest = new RestRequest($"api/device/GetMonitoredDeploymentMappings?deviceId={deviceId.ToString()}");
                restRequest.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    response = await _client.ExecuteAsync(restRequest);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetMonitoredDeploymentMappings Error:" + ex.Message, []);
                    return null;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<List<DeploymentMappingDto>>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetMonitoredDeploymentMappings Error:" + ex.Message, []);
                        return null;
                    }
                }
                else
                {
                    // Setting CurrentToken to null after a 401 stops the rejected token from
                    // staying cached in this client; the method still returns null for this call.
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        CurrentToken = null;
                    }

                    _logger.LogInformation("GetMonitoredDeploymentMappings StatusCode:" + response.StatusCode.ToString());
                    if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                }

                return null;
            }
            return null;
        }
        /// <summary>
        /// Activates the assignment model tied to an order position. Returns true on 200 and false
        /// on other statuses, on errors or when the token check fails; a 404 on an activated
        /// gateway throws.
        /// </summary>
        public async Task<bool> ActivateAssigmentModelByPosition(Guid orderPositionID)
        {
            if (await CheckToken("ActivateAssigmentModelByPosition"))
            {
                RestResponse response = null;

                var restRequest = new RestRequest($"api/device/ActivateAssigmentModelByPosition?orderPositionID={orderPositionID.ToString()}");
                restRequest.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    response = await _client.ExecuteAsync(restRequest);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetDeploymentMappings Error:" + ex.Message, []);
                    return false;
                }

                _logger.LogInformation("ActivateAssigmentModel StatusCode: " + response.StatusCode.ToString());

                // Only 200 counts as success here, while UpdateHeartbeatDataIsInRange expects 202.
                if (response.StatusCode == HttpStatusCode.OK)
                    return true;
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
        /// Fetches the gateway client configuration for a target device, sent as childId. Returns
        /// the parsed config on 200 and null otherwise.
        /// </summary>
        public async Task<IntelvProGatewayClientConfigurationDto> GetIntelvProGatewayClientConfig(Guid targetDeviceID)
        {
            if (await CheckToken("GetIntelvProGatewayClientConfig"))
            {
                var restRequest = new RestRequest($"api/device/GetIntelvProGatewayClientConfig?childId={targetDeviceID.ToString()}");
                restRequest.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    var response = await _client.ExecuteAsync(restRequest);

                    _logger.LogInformation("ActivateAssigmentModel StatusCode: " + response.StatusCode.ToString());

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        var result = JsonConvert.DeserializeObject<IntelvProGatewayClientConfigurationDto>(response.Content);
                        return result;
                    }
                    else
                    {
                        // This throw sits inside the try block whose catch handles every
                        // Exception, so a 404 on an activated gateway is logged and turned into
                        // null instead of reaching the caller.
                        if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                        {
                            throw new Exception();
                        }
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetDeploymentMappings Error:" + ex.Message);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches the services to watch while the client is offline, keeping only those with
        /// WatchStatus set. Returns null when the status is not 200, the body cannot be parsed or
        /// the token check fails.
        /// </summary>
        internal async Task<List<ServiceDto>> GetServiceToWatchOffline(Guid deviceId)
        {
            if (await CheckToken("GetServiceToWatchOffline"))
            {
                RestResponse response = null;

                // deviceId is sent as the main device and GlobalData.DeviceId as subDeviceId, so
                // the global device id must be set before this call.
                var restRequest = new RestRequest($"api/Availability/GetServicesClientOffline?deviceId={deviceId.ToString()}&subDeviceId={GlobalData.DeviceId.ToString()}");
                restRequest.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    response = await _client.ExecuteAsync(restRequest);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetServiceToWatch Error:" + ex.Message, []);
                    return null;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        var resultReports = JsonConvert.DeserializeObject<List<ServiceDto>>(response.Content);

                        // For example, if three services come back and two have WatchStatus true,
                        // the method returns those two; if none do, it returns an empty list, not
                        // null.
                        var result = resultReports.Where(x => x.WatchStatus).ToList();

                        if (result != null)
                        {
                            return result;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetServiceToWatch Error:" + ex.Message, []);
                    }
                }
                else
                {
                    // Unlike most methods here, the 404 rule checks IsGateway, not
                    // IsGatewayActivated. The throw sits outside the try block, so it reaches the
                    // caller.
                    if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway)
                        throw new Exception();
                    _logger.LogError("GetServiceToWatch StatusCode:" + response.StatusCode.ToString(), []);
                }
            }
            return null;
        }
    }
}
