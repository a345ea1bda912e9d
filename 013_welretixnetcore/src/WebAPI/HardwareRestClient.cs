/*
 * Wraps the REST calls that a device agent or gateway makes to a remote agent service. It reads
 * the management model, deployments, USB, maintenance, service, version, file-watch and terms
 * data, and sends heartbeats, inventory, deployment mappings, update info, warn limits and change
 * history. Most methods follow the same path: await CheckToken with the method's name, build a
 * RestRequest with a Bearer header taken from the static CurrentToken, send it through the shared
 * _client, map the status code to a value, null or false, and deserialize the body with
 * Newtonsoft.Json. Transport and parse errors are mostly logged and turned into null or false,
 * while several senders throw a bare Exception on a 404 when the GlobalData gateway flags are set.
 */
using welreTix.netcore.Data;
using welreTix.netcore.Data.ClientDto;
using welreTix.netcore.WebAPI;
using welreTix.netcore.Enum;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RestSharp;
using System.Net;
using System.Threading;

namespace welreTix.netcore.WebAPI;
public partial class HardwareRestClient
{
    /// <summary>
    /// TestUrl and BaseUrlTest hold the same local address; the other three are the local, preview
    /// and production service roots.
    /// </summary>
    const string TestUrl = "http://localhost:23462/";
    const string BaseUrlTest = "http://localhost:23462/";
    const string BaseUrlLocal = "https://linux-agentservices.local.example/";
    const string BaseUrlPreView = "https://agentservice-preview.example/";
    const string BaseUrlProductiv = "https://agentservice.example/";

    /// <summary>
    /// Shared client that every request method sends through; requests carry only relative paths
    /// such as "api/device/...", so the base address must come from this client.
    /// </summary>
    RestClientWithToken _client;

    /// <summary>
    /// Static, so one token is shared by all instances; each request reads CurrentToken.Token while
    /// building its header, so a null CurrentToken makes that line throw before anything is sent.
    /// </summary>
    public static AuthResponse CurrentToken;

    /// <summary>
    /// Receives every error and warning logged by the request methods, which log and swallow most
    /// failures instead of rethrowing.
    /// </summary>
    readonly private ILogger<object> _logger;
    internal async Task GetUsersForRemote(ArtOfProgrammingType? type)
    {
        
    }

    internal async Task GetNextUser(Guid userId)
    {
        
    }

    internal async Task<ManagementModel> GetModel()
    {
        // CheckToken receives this method's name; when it returns false, no request is sent and
        // the method falls through to the final null.
        if (await CheckToken(nameof(GetModel)))
        {
            var request = new RestRequest("api/Gateway/GetModel");
            request.AddHeader("Authorization", $"Bearer {HardwareRestClient.CurrentToken.Token}");
            try
            {
                var response = await _client.ExecuteAsync(request);
                _logger.LogInformation($"GetModel StatusCode: {response.StatusCode}");
                // Only 200 is parsed; any other status, including other 2xx codes, yields null,
                // the same value a failure produces.
                if (response.StatusCode == HttpStatusCode.OK)
                    return JsonConvert.DeserializeObject<ManagementModel>(response.Content);
                else
                    return null;
            }
            catch (Exception ex)
            {
                // Catches both transport errors and JSON parse errors; after logging, control
                // falls through to the final return null.
                _logger.LogError($"GetModel: {ex}");
            }
        }
        return null;
    }

    public HardwareRestClient(ILogger<object> logger)  
    {
        // The logger is stored before InitRestClient runs, and every request method relies on the
        // setup done in that call.
        _logger = logger;
        InitRestClient();
    }

    public async Task<List<DeploymentMappingDto>> GetFirstDeploys(CancellationToken token = default)
    {
        if (await CheckToken(nameof(GetFirstDeploys)))
        {
            // POST without a body; the request carries only the Authorization header.
            var request = new RestRequest("api/deploys/FindFirstDeploys", Method.Post);
            request.AddHeader("Authorization", $"Bearer {HardwareRestClient.CurrentToken.Token}");
            RestResponse response;

            try
            {
                // The cancellation token goes to RestSharp; a cancellation surfaces as an
                // exception that the catch turns into a logged null, not a thrown
                // OperationCanceledException.
                response = await _client.ExecuteAsync(request, token);
            }
            catch (Exception ex)
            {
                _logger.LogError("FindFirstDeploys Error:" + ex.Message);
                return null;
            }

            // IsSuccessful covers completed 2xx responses, so the status checks below only
            // distinguish among 2xx codes.
            if (response.IsSuccessful)
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<List<DeploymentMappingDto>>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("FindFirstDeploys" + ex.Message);
                        return null;
                    }
                }
                else if (response.StatusCode == HttpStatusCode.Accepted)
                    return new List<DeploymentMappingDto>();
                else if (response.StatusCode == HttpStatusCode.NoContent)
                    return new List<DeploymentMappingDto>();
                // Result mapping: 200 gives the parsed list, 202 and 204 give an empty list, and
                // any other 2xx, for example 201, gives null.
                return null;
            }
            else
            {
                // Every non-2xx response is logged with its status code and returns null.
                _logger.LogError("GetDevicesServicesToWatch response:" + response.StatusCode.ToString());
                return null;
            }            
        }
        return null;
        }

    internal async Task<UsbWatcherSettingsDeviceDto> GetUsbWatchSettingsOffline(Guid deviceId)
    {
        if (await CheckToken(nameof(GetUsbWatchSettingsOffline)))
        {
            // The query pairs the requested device id with this gateway's own GlobalData.DeviceId.
            var request2 = new RestRequest($"api/device/GetUsbWatchSettingsOffline?deviceId={deviceId.ToString()}&gatewayId={GlobalData.DeviceId}");
            request2.AddHeader("Authorization", $"Bearer {HardwareRestClient.CurrentToken.Token}");

            RestResponse response = null;
            try
            {
                response = await _client.ExecuteAsync(request2);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<UsbWatcherSettingsDeviceDto>(response.Content);
                }
                else if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    // A 204 yields an empty settings object, not null, so callers can tell an
                    // empty answer from a failed call, which returns null.
                    return new UsbWatcherSettingsDeviceDto();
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

    internal async Task<bool> SetDeploymentMappingOffline(Guid deviceId, DeploymentMappingDto setDeploymentMapping)
    {
        if (await CheckToken(nameof(SetDeploymentMappingOffline)))
        {
            var request = new RestRequest("api/device/SetDeploymentMappingOffline", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(setDeploymentMapping));
            request.AddHeader("Authorization", $"Bearer {HardwareRestClient.CurrentToken.Token}");
            request.RequestFormat = DataFormat.Json;

            try
            {
                var response = await _client.ExecuteAsync(request);
                // Only 200 counts as success; any other status, including 202, returns false.
                if (response.StatusCode == HttpStatusCode.OK)
                    return true;
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError("SetDeploymentMapping ERROR:" + ex.Message);
                return false;                
            }
        }
        return false;
    }

    internal async Task<bool> SendHeartBeatOffline(HeadHeartBeatData sendHeartBeat)
    {
        // The offline DTO is built from the heartbeat and then stamped with the tenant ids from
        // GlobalData.
        HeadHeartBeatDataOffline dto = new HeadHeartBeatDataOffline(sendHeartBeat);
        
        // MandantId.Value throws InvalidOperationException when GlobalData.MandantId is null,
        // before any request is built.
        dto.MandantId = GlobalData.MandantId.Value;
        dto.ResellerId = GlobalData.ResellerId; ;

        RestResponse response = null;

        // No CheckToken call here, so CurrentToken must already hold a token, or the header line
        // throws outside the try.
        var request = new RestRequest("api/Availability/SetHeartbeatDataOffline", Method.Post);
        request.AddJsonBody(JsonConvert.SerializeObject(dto));
        request.AddHeader("Authorization", $"Bearer {HardwareRestClient.CurrentToken.Token}");
        request.RequestFormat = DataFormat.Json;

        try
        {
            response = await _client.ExecuteAsync(request);
        }
        catch (Exception ex)
        {
            _logger.LogError("SendHeartBeat Error:" + ex.Message);
            return false;
        }

        // Only 202 counts as a delivered heartbeat.
        if (response.StatusCode == HttpStatusCode.Accepted)
            return true;

        // A 404 while GlobalData.IsGatewayActivated is true throws a plain Exception outside any
        // try, so it reaches the caller; every other status returns false.
        if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
            throw new Exception();

        return false;
    }

    internal async Task<MaintenanceDto> GetMaintenanceOffline(Guid deviceId)
    {
        // Stays null unless a 200 response arrives, so a failed token check, a non-200 status and
        // an error all return null.
        MaintenanceDto result = null;
        if (await CheckToken(nameof(GetMaintenanceOffline)))
        {
            var request = new RestRequest($"api/Availability/GetMaintenanceDataAgentOffline?deviceId={deviceId.ToString()}&gatewayId={GlobalData.DeviceId}");
            request.AddHeader("Authorization", $"Bearer {HardwareRestClient.CurrentToken.Token}");
            request.AddHeader("Content-Type", "application/json");
            try
            {
                // Parse errors from the deserialize below are also caught, logged and returned as
                // null.
                var response = await _client.ExecuteAsync(request);
                if (response.StatusCode == HttpStatusCode.OK)
                    result = JsonConvert.DeserializeObject<MaintenanceDto>(response.Content);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetMaintenance Error:" + ex.Message);
                return null;
            }
        }
        return result;
    }

    internal async void GetMP()
    {
        var request = new RestRequest("api/device/GetMP");
        request.AddHeader("Authorization", $"Bearer {HardwareRestClient.CurrentToken.Token}");
        request.AddHeader("Content-Type", "application/json");
        try
        {
            var response = await _client.ExecuteAsync(request);
        }
        catch (Exception ex)
        {
            _logger.LogError("GetAdaptersWithoutReports Error:" + ex.Message);
            return;
        }

    }

    internal async Task<CustomizingDataDto> GetCustomizingOffline(Guid deviceId, CustomizingDataDto customizingReceived)
    {
        if (await CheckToken(nameof(GetCustomizingOffline)))
        {
            // POST that sends the received customizing data as the body and, on 200, returns the
            // CustomizingDataDto from the response.
            var request = new RestRequest("api/device/GetCustomizingDataOffline", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(customizingReceived));
            request.AddHeader("Authorization", $"Bearer {HardwareRestClient.CurrentToken.Token}");
            request.RequestFormat = DataFormat.Json;

            try
            {
                var response = await _client.ExecuteAsync(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<CustomizingDataDto>(response.Content);
                }
                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetCustomizing ERROR:" + ex.Message);
                return null;
            }
        }
        return null;

    }

    internal async Task<List<Service>> GetServicesClientOffline(Guid deviceId)
    {
        List<Service> result = null;
        if (await CheckToken(nameof(GetServicesClientOffline)))
        {
            // The query uses GlobalData.DeviceId, the device this agent runs on, not the deviceId
            // argument.
            var request = new RestRequest($"api/Availability/GetServicesClientOfflineOnly?deviceId={GlobalData.DeviceId}");
            request.AddHeader("Authorization", $"Bearer {HardwareRestClient.CurrentToken.Token}");
            request.AddHeader("Content-Type", "application/json");
            try
            {
                // A 200 with a body fills result; other statuses leave it null without logging.
                var response = await _client.ExecuteAsync(request);
                if (response.StatusCode == HttpStatusCode.OK)
                    result = JsonConvert.DeserializeObject<List<Service>>(response.Content);
            }
            catch(Exception ex)
            {
                _logger.LogError("GetServices Error:" + ex.Message);
                return null;
            }
        }
        return result;
    }

    internal async Task<List<AgentVersionInfo>> GetAllAgentVersionInfoOffline(Guid deviceId)
    {
        List<AgentVersionInfo> result = null;
        if (await CheckToken(nameof(GetAllAgentVersionInfoOffline)))
        {
            // The request carries no device id; the full list comes back, and anything but 200
            // leaves result null.
            var request = new RestRequest("api/device/GetAllAgentVersionInfos");
            request.AddHeader("Authorization", $"Bearer {HardwareRestClient.CurrentToken.Token}");
            request.AddHeader("Content-Type", "application/json");
            try
            {
                var response = await _client.ExecuteAsync(request);
                if (response.StatusCode == HttpStatusCode.OK)
                    result = JsonConvert.DeserializeObject<List<AgentVersionInfo>>(response.Content);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAllAgentVersionInfo Error:" + ex.Message);
                return null;
            }
        }
        return result;
    }

    internal async Task<AgbDataDto> GetAgbDataOffline(Guid deviceId)
    {
        // Built before the token check, so a null GlobalData.MandantId throws here even when
        // CheckToken would fail; AgbCustomerId is sent as null.
        AgbDataDto agbSendDto = new AgbDataDto()
        {
            AgbMandantId = GlobalData.MandantId.Value,
            AgbResellerId = GlobalData.ResellerId,
            AgbCustomerId = null
        };

        AgbDataDto currentAgb = null;
        if (await CheckToken(nameof(GetAgbDataOffline)))
        {
            var request = new RestRequest("api/device/GetAgbData", Method.Post);
            request.AddHeader("Authorization", $"Bearer {HardwareRestClient.CurrentToken.Token}");
            request.AddHeader("Content-Type", "application/json");
            request.AddJsonBody(JsonConvert.SerializeObject(agbSendDto));
            request.RequestFormat = DataFormat.Json;
            RestResponse response = null;
            try
            {
                // Sent with the synchronous Post call; an exception is logged and leaves response
                // null, so currentAgb stays null.
                response = _client.Post(request);
            }
            catch (Exception ex)
            {

                _logger.LogError("GetAgbData Execute: " + ex.Message);
            }

            if (response != null)
            {
                // A non-200 status is logged only as a warning; the deserialize in the else branch
                // sits outside any try, so malformed JSON propagates to the caller.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    _logger.LogWarning("GetAgbData - HttpStatusCode:" + response.StatusCode.ToString());
                }
                else
                    currentAgb = JsonConvert.DeserializeObject<AgbDataDto>(response.Content);

            }

        }
        return currentAgb;
    }

    internal async Task<bool> SetMaintenaceOffline(Guid deviceId, MaintenanceDto dto)
    {
        // No CheckToken call, so CurrentToken must already be set; only 202 counts as success.
        var request = new RestRequest("api/Availability/InsertOrUpdateMaintenanceDataOffline", Method.Post);
        request.AddJsonBody(JsonConvert.SerializeObject(dto));
        request.AddHeader("Authorization", $"Bearer {HardwareRestClient.CurrentToken.Token}");
        request.RequestFormat = DataFormat.Json;

        try
        {
            var response = await _client.ExecuteAsync(request);
            if (response.StatusCode == HttpStatusCode.Accepted)
                return true;
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError("SetMaintenace ERROR:" + ex.Message);
            return false;
        }
    }

    internal async Task<bool> InsertNetworkInventoryDataOffline(NetworkInventoryDto inventoryDto)
    {
        if (await CheckToken(nameof(InsertNetworkInventoryDataOffline)))
        {
            var request = new RestRequest("api/device/InsertNetworkInventory", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(inventoryDto));
            request.AddHeader("Authorization", $"Bearer {HardwareRestClient.CurrentToken.Token}");
            request.RequestFormat = DataFormat.Json;
            try
            {
                var response = await _client.ExecuteAsync(request);
                // Only 200 counts as success for the inventory upload.
                if (response.StatusCode == HttpStatusCode.OK)
                    return true;

                // This throw sits inside the try, so the catch below logs it and the method
                // returns false; the caller never sees the exception.
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    throw new Exception();
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError("InsertNetworkInventoryDataOffline:" + ex.Message);
                return false;                
            }
        }
        return false;
    }

    internal async Task<List<AdapterDto>> GetAdaptersWithoutReportsOffline(Guid deviceId)
    {
        if (await CheckToken(nameof(GetAdaptersWithoutReportsOffline)))
        {
            RestResponse response = null;
            // Only the device id goes into the query; no gateway id is added.
            var request = new RestRequest($"api/device/GetOnlyAdaptersOffline?deviceId={deviceId.ToString()}");
            request.AddHeader("Authorization", $"Bearer {HardwareRestClient.CurrentToken.Token}");

            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAdaptersWithoutReports Error:" + ex.Message);
                return null;
            }
            // response is non-null here because the catch above returns early on any send error.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                try
                {
                    // A parse failure is caught separately and logged, then returns null.
                    return JsonConvert.DeserializeObject<List<AdapterDto>>(response.Content);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetAdaptersWithoutReports Error:" + ex.Message);
                    return null;
                }
            }
            else
            {
                _logger.LogError("GetAdaptersWithoutReports StatusCode: " + response.StatusCode.ToString());
                // Unlike the inventory upload, this throw is outside the try, so a 404 with
                // IsGatewayActivated set reaches the caller.
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    throw new Exception();
                return null;
            }
        }
        return null;

    }

    internal async Task<List<FileWatchDto>> GetFileWatchDataOffline(Guid deviceId)
    {
        if (await CheckToken(nameof(GetFileWatchDataOffline)))
        {
            var request = new RestRequest($"api/device/GetFileWatchData?deviceId={deviceId.ToString()}");
            request.AddHeader("Authorization", $"Bearer {HardwareRestClient.CurrentToken.Token}");
            try
            {
                var response = await _client.ExecuteAsync(request);
                // Only 200 is parsed; parse errors fall into the catch, which logs the full
                // exception text, not just the message.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<List<FileWatchDto>>(response.Content);
                }
                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetFileWatchData: " + ex.ToString());
                return null;
            }
        }
        return null;
    }

    internal async Task<bool> UpdateDeviceWindowsUpdateInfoOffline(DeviceWindowsUpdateInfo updateInfo)
    {
        if (await CheckToken(nameof(UpdateDeviceWindowsUpdateInfoOffline)))
        {
            var request = new RestRequest("api/device/InsertOrUpdateDeviceWindowsUpdatesOffline", Method.Post);
            RestResponse response = null;
            request.AddJsonBody(JsonConvert.SerializeObject(updateInfo));
            request.AddHeader("Authorization", $"Bearer {HardwareRestClient.CurrentToken.Token}");
            request.RequestFormat = DataFormat.Json;
            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("UpdateDeviceWindowsUpdateInfo Error:" + ex.ToString());
                return false;
            }
            // Only 202 counts as success.
            if (response.StatusCode == HttpStatusCode.Accepted)
                return true;

            // Checks GlobalData.IsGateway, not IsGatewayActivated; the throw is outside the try,
            // so the caller receives it.
            if (GlobalData.IsGateway && response.StatusCode == HttpStatusCode.NotFound)
                throw new Exception();
            return false;
        }
        return false;
    }

    internal async Task<List<WarnLimitsDto>> InsertAvailableWarnlimitsOffline(List<WarnLimitsDto> limits)
    {
        if (await CheckToken(nameof(InsertAvailableWarnlimitsOffline)))
        {
            RestResponse response = null;
            var request = new RestRequest("api/device/InsertWarnlimitsForDeviceOffline", Method.Post);
            request.AddHeader("Authorization", $"Bearer {HardwareRestClient.CurrentToken.Token}");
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

            // On 200, the method returns the list from the response body, not the limits passed
            // in.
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
                // Same 404 rule as the update-info sender: an exception reaches the caller when
                // IsGateway is set; otherwise null.
                if (GlobalData.IsGateway && response.StatusCode == HttpStatusCode.NotFound)
                    throw new Exception();
                return null;
            }
        }
        return null;
    }

    public async Task<bool> CheckGatewayToken()
    {
        // Overwrites the static token for every instance, even when GetAuthToken returns null.
        CurrentToken = await GetAuthToken();

        // Returns true when no token was obtained and false when one was stored.
        return CurrentToken == null;
    }

    internal async Task<bool> InsertDeviceChangeHistoryOffline(List<DeviceChangeHistoryItem> changes, Guid deviceId)
    {
        if (await CheckToken(nameof(InsertDeviceChangeHistoryOffline)))
        {
            // Sent as PATCH, unlike the other senders, which use POST.
            var request = new RestRequest("api/Device/InsertDeviceChangeHistoryOffline", Method.Patch);
            // Writes deviceId into each item of the caller's list before serializing, so the
            // caller's objects are changed; an empty list is sent as an empty JSON array.
            foreach (var item in changes)
            {
                item.DeviceId = deviceId;
            }
            RestResponse response = null;

            request.AddJsonBody(JsonConvert.SerializeObject(changes));
            request.AddHeader("Authorization", $"Bearer {HardwareRestClient.CurrentToken.Token}");
            request.RequestFormat = DataFormat.Json;

            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch(Exception ex)
            {
                _logger.LogError("InsertDeviceChangeHistoryOffline Error:" + ex.Message);
                return false;
            }

            // Only 202 counts as success.
            if (response.StatusCode == HttpStatusCode.Accepted)
                return true;

            // A 404 while IsGateway is set throws to the caller because it is outside the try;
            // every other status returns false.
            if (GlobalData.IsGateway && response.StatusCode == HttpStatusCode.NotFound)
                throw new Exception();
            return false;
        }
        return false;
    }
}
