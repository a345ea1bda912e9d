/*
 * Sends device, user, adapter and software records to a REST backend and fetches device
 * configuration from it, one HTTP call per method, all through the class's shared _client, _logger
 * and CurrentToken. Each method first awaits CheckToken with its own name and returns false or
 * null without sending when that check fails. Otherwise it builds either a GET with query
 * parameters or a POST with a Newtonsoft-serialized body, and adds a Bearer header. Exceptions
 * from the request are logged and become false or null, and each endpoint accepts exactly one
 * success status, either OK or Accepted.
 */
using welreTix.netcore.Controller.VirtualMachineController;
using welreTix.netcore.Data;
using welreTix.netcore.WebAPI;
using welreTix.netcore.Data.RemoteObjects;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RestSharp;
using System.Net;

namespace welreTix.netcore.WebAPI;

public partial class HardwareRestClient
{
    /// <summary>
    /// Asks the backend to activate a user for a given device with a GET that carries both Guids in
    /// the query string. It returns the server's own bool only on 200 OK with a body Newtonsoft can
    /// read as a bool. A failed token check, a thrown request, any other status or an unreadable
    /// body all give false. Unlike every other method in this file, a 404 never throws here,
    /// whatever the gateway flags hold.
    /// </summary>
    internal async Task<bool> ActivateRandomUserOffline(Guid userId, Guid deviceÍd)
    {
        // CheckToken is awaited before the header below reads CurrentToken.Token, so the header
        // carries whatever token is in place after the check; when the check returns false, no
        // request is sent.
        if (await CheckToken("ActivateRandomUserOffline"))
        {
            RestResponse response = null;
            // Each Guid is appended in its default ToString form of 32 hex digits in 8-4-4-4-12
            // groups joined by hyphens (36 characters in all), so the query string needs no
            // escaping.
            var request = new RestRequest("api/device/ACtivateRandomUserOffline" + "?userId=" + userId + "&deviceId=" + deviceÍd);
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
            request.Method = Method.Get;
            try
            {
                // An exception thrown by ExecuteAsync is caught below and shows up only in the
                // log; the caller just sees false.
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("ActivateRandomUser Offline:" + ex.Message);
                return false;
            }

            // Only 200 OK counts as success for this endpoint; every other code, 404 included,
            // goes to the else branch and returns false.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                _logger.LogInformation("ActivateRandomUser CONTENT: " + response.Content);
                try
                {
                    // The body is expected to be a bare JSON boolean such as true or false; text
                    // that Newtonsoft cannot turn into a bool is logged and treated as false.
                    return JsonConvert.DeserializeObject<bool>(response.Content);
                }
                catch (Exception ex)
                {
                    _logger.LogError("ActivateRandomUser Offline Error:" + ex.Message);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        return false;
    }
    /// <summary>
    /// Online counterpart of the method above: the same GET shape with only userId in the query,
    /// and the same bool parsing on 200 OK. The difference is the non-OK branch, where a 404 while
    /// GlobalData.IsGateway is set escapes as an exception instead of returning false.
    /// </summary>
    internal async Task<bool> ActivateRandomUser(Guid userId)
    {
        if (await CheckToken("ActivateRandomUser"))
        {
            RestResponse response = null;
            var request = new RestRequest("api/device/ACtivateRandomUser" + "?userId=" + userId);
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
            request.Method = Method.Get;
            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("ActivateRandomUser Error:" + ex.Message);
                return false;
            }

            // The success check is identical to the offline variant; only the handling of other
            // statuses differs.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                _logger.LogInformation("ActivateRandomUser CONTENT: " + response.Content);
                try
                {
                    return JsonConvert.DeserializeObject<bool>(response.Content);
                }
                catch (Exception ex)
                {
                    _logger.LogError("ActivateRandomUser Error:" + ex.Message);
                    return false;
                }
            }
            else
            {
                // The exception carries no message and no inner exception, so a caller can tell
                // this case apart from an ordinary false only by catching it; the same
                // 404-plus-flag rule recurs in every method that follows.
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway)
                {
                    throw new Exception();
                }
                return false;
            }
        }
        return false;
    }
    /// <summary>
    /// Fetches the configuration DTO for one device by GET. It returns null when the token check
    /// fails, the request throws, the status is not OK or the body does not deserialize; a 404
    /// while GlobalData.IsGateway is set throws instead.
    /// </summary>
    internal async Task<IntelvProDeviceConfigurationInfoDto> GetIntelvProDeviceConfigurationInfoOffline(Guid deviceId)
    {
        if (await CheckToken("GetIntelvProDeviceConfigurationInfoOffline"))
        {
            RestResponse response = null;
            var request = new RestRequest("api/device/GetIntelvProDeviceConfigurationInfoOffline" + "?deviceId=" + deviceId);
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
            request.Method = Method.Get;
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
                _logger.LogInformation("GetIntelvProDeviceConfigurationInfo" + response.Content);
                try
                {
                    // A body holding the JSON literal null also deserializes to null, so the
                    // caller gets the same null for that body as for every failure path.
                    return JsonConvert.DeserializeObject<IntelvProDeviceConfigurationInfoDto>(response.Content);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetIntelvProDeviceConfigurationInfo Error:" + ex.Message);
                    return null;
                }
            }
            else
            {
                // Throwing here skips the null return, so a caller that reads null as "no
                // configuration" never receives this 404 case as null.
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway)
                {
                    throw new Exception();
                }
                return null;
            }
        }
        return null;
    }
    /// <summary>
    /// Posts the supplied DTO as JSON to InsertOrUpdatevProDeviceInfoOffline and reports success as
    /// a bool. Only 202 Accepted returns true here, so a 200 OK from this endpoint would give
    /// false.
    /// </summary>
    internal async Task<bool> InsertOrUpdateAmtStatusOffline(IntelvProDeviceInfoDto amtDto)
    {
        if (await CheckToken("InsertOrUpdateAmtStatusOffline"))
        {
            RestResponse response = null;
            var request = new RestRequest("api/device/InsertOrUpdatevProDeviceInfoOffline", Method.Post);
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
            // The DTO is serialized by Newtonsoft before it reaches AddJsonBody, so Newtonsoft's
            // settings decide the field names in the payload.
            request.AddJsonBody(JsonConvert.SerializeObject(amtDto));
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
            // The response body is never read; the status code alone decides the result.
            if (response.StatusCode == HttpStatusCode.Accepted)
            {
                return true;
            }
            // Reached for every status other than Accepted; only 404 together with
            // GlobalData.IsGateway throws, and everything else returns false.
            if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway)
            {
                throw new Exception();
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Posts a password-change DTO and returns true only on 202 Accepted. The status code is logged
    /// at information level before it is checked, so every completed call leaves a log line even
    /// when the result is false.
    /// </summary>
    internal async Task<bool> UpdateRandomUserPassword(NewPasswordDto pswDto)
    {
        if (await CheckToken("UpdateRandomUserPassword"))
        {
            RestResponse response = null;
            var request = new RestRequest("api/device/UpdateRandomUserPassword", Method.Post);
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
            request.AddJsonBody(JsonConvert.SerializeObject(pswDto));
            request.RequestFormat = DataFormat.Json;
            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("UpdateRandomUserPassword Error:" + ex.Message);
                return false;
            }
            
            _logger.LogInformation(response.StatusCode.ToString());
            if (response.StatusCode == HttpStatusCode.Accepted)
            {
                return true;
            }
            if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway)
            {
                throw new Exception();
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Posts virtual controller information as JSON and returns true only on 200 OK. A non-OK code
    /// is first logged as an error with its value; the 404-plus-IsGateway check then decides
    /// between throwing and returning false.
    /// </summary>
    internal async Task<bool> InsertOrUpdateDeviceVirtualMachineControllerInfo(InsertOrUpdateDeviceVirtualControllerInfoDto vmInfoDto)
    {
        if (await CheckToken("InsertOrUpdateDeviceVirtualMachineControllerInfo"))
        {
            RestResponse response = null;
            var request = new RestRequest("api/device/InsertOrUpdateDeviceVirtualControllerInfo", Method.Post);
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
            request.AddJsonBody(JsonConvert.SerializeObject(vmInfoDto));
            request.RequestFormat = DataFormat.Json;
            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("InsertOrUpdateDeviceVirtualMachineControllerInfo Error:" + ex.Message);
                return false;
            }

            _logger.LogInformation(response.StatusCode.ToString());
            // For this endpoint OK is the success code, while several neighbouring bool-returning
            // posts expect Accepted.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                _logger.LogError($"InsertOrUpdateDeviceVirtualMachineControllerInfo:  {response.StatusCode}");
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway)
                {
                    throw new Exception();
                }
                return false;
            }

        }
        return false;
    }
    /// <summary>
    /// Posts a controller DTO and returns the server's version of it, deserialized from a 200 OK
    /// body, or null on a token failure, a thrown request or any other status. The deserialization
    /// is not wrapped in a try here, so an exception from a body Newtonsoft rejects reaches the
    /// caller instead of becoming null.
    /// </summary>
    internal async Task<DeviceRaidControllerDto> InsertOrUpdateDeviceRaidController(DeviceRaidControllerDto rcDto)
    {
        if (await CheckToken("InsertOrUpdateDeviceRaidController"))
        {
            RestResponse response = null;
            var request = new RestRequest("api/device/InsertOrUpdateDeviceRaidController", Method.Post);
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
            request.AddJsonBody(JsonConvert.SerializeObject(rcDto));
            request.RequestFormat = DataFormat.Json;
            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("InsertOrUpdateDeviceRaidController Error:" + ex.Message);
                return null;
            }

            _logger.LogInformation(response.StatusCode.ToString());
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<DeviceRaidControllerDto>(response.Content);
            }
            else
            {
                _logger.LogError($"InsertOrUpdateDeviceRaidControllerInfo:  {response.StatusCode}");
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway)
                {
                    throw new Exception();
                }
                return null;
            }

        }
        return null;
    }
    /// <summary>
    /// Sends device-manager data as JSON to the InsertOrUpdatePnPDeviceInfo route and returns true
    /// only on 200 OK. It uses the same error logging and the same 404-plus-IsGateway throw as the
    /// controller-info post.
    /// </summary>
    internal async Task<bool> InsertOrUpdateDeviceManagerInfo(DeviceManagerDataDto deviceManagerDto)
    {
        if (await CheckToken("InsertOrUpdateDeviceManagerInfo"))
        {
            RestResponse response = null;
            var request = new RestRequest("api/device/InsertOrUpdatePnPDeviceInfo", Method.Post);
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
            request.AddJsonBody(JsonConvert.SerializeObject(deviceManagerDto));
            request.RequestFormat = DataFormat.Json;
            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("InsertOrUpdateDeviceManagerInfo Error:" + ex.Message);
                return false;
            }

            _logger.LogInformation(response.StatusCode.ToString());
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                _logger.LogError($"InsertOrUpdateDeviceManagerInfo:  {response.StatusCode}");
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway)
                {
                    throw new Exception();
                }
                return false;
            }

        }
        return false;
    }
    /// <summary>
    /// Posts a new user-name DTO to CreateNewDeviceUser and returns true only on 200 OK. A non-OK
    /// status is logged at information level rather than as an error, and then the usual
    /// 404-plus-IsGateway rule applies.
    /// </summary>
    internal async Task<bool> CreateDeviceUser(NewUserNameDto userDto)
    {
        if (await CheckToken("CreateDeviceUser"))
        {
            RestResponse response = null;
            var request = new RestRequest("api/device/CreateNewDeviceUser", Method.Post);
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
            request.AddJsonBody(JsonConvert.SerializeObject(userDto));
            request.RequestFormat = DataFormat.Json;
            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("CreateDeviceUser Error:" + ex.Message);
                return false;
            }
            _logger.LogInformation(response.StatusCode.ToString());
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            else
            {
                _logger.LogInformation("CreateDeviceUser StatusCode:" + response.StatusCode.ToString());
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway)
                {
                    throw new Exception();
                }
                return false;
            }
        }
            return false;
    }

    /// <summary>
    /// Activates an assignment by order position for a device with a GET, sending guid as
    /// orderPositionID. Only the status decides the result: 200 OK gives true and the body is
    /// ignored, unlike the random-user methods, which parse a bool from the body.
    /// </summary>
    internal async Task<bool> ActivateAssigmentModelByPositionOffline(Guid guid, Guid deviceId)
    {
        if (await CheckToken("ActivateAssigmentModelByPositionOffline"))
        {
            var request = new RestRequest("api/device/ActivateAssigmentModelByPositionOffline" + "?orderPositionID=" + guid + "&deviceId=" + deviceId);
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
            request.Method = Method.Get;
            RestResponse response = null;
            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetDeploymentMappings Error:" + ex.Message);
                return false;
            }
            // This is logged for every completed request before the status is checked, so both
            // outcomes leave a log line.
            _logger.LogInformation("ActivateAssigmentModel StatusCode: " + response.StatusCode.ToString());
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway)
            {
                throw new Exception();
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Posts a mapping DTO. A 202 Accepted means true and a 404 while GlobalData.IsGateway is set
    /// throws; every other outcome, a thrown request included, gives false.
    /// </summary>
    internal async Task<bool> UpdateDeploymentMappingOffline(DeploymentMappingDto mappingDto)
    {
        if (await CheckToken("UpdateDeploymentMappingOffline"))
        {
            RestResponse response = null;
            var request = new RestRequest("api/device/UpdateDeploymentMappingOffline", Method.Post);
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
            request.AddJsonBody(JsonConvert.SerializeObject(mappingDto));
            request.RequestFormat = DataFormat.Json;
            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("UpdateDeploymentMapping Error:" + ex.Message);
                return false;
            }

            if (response.StatusCode == HttpStatusCode.Accepted)
            {
                return true;
            }
            if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway)
            {
                throw new Exception();
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Posts backup data as JSON under the same Accepted-only success rule. The body is added
    /// before the Authorization header here; those two calls touch separate parts of the request,
    /// so their order does not change what is sent.
    /// </summary>
    internal async Task<bool> InsertEvoltBackupDataOffline(EvoltBackupData backupData)
    {
        if (await CheckToken("InsertEvoltBackupDataOffline"))
        {
            RestResponse response = null;
            var request = new RestRequest("api/device/InsertEvoltBackupDataOffline", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(backupData));
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
            request.RequestFormat = DataFormat.Json;
            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("InsertEVaultBackupData Error:" + ex.Message);
                return false;
            }
            
            if (response.StatusCode == HttpStatusCode.Accepted)
            {
                return true;
            }
            if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway)
            {
                throw new Exception();
            }
            return false;
        }
        return false;
    }
    /// <summary>
    /// Fetches the feature configuration for one device by GET with the same null-on-failure
    /// pattern as the configuration-info fetch, including the throw on a 404 while
    /// GlobalData.IsGateway is set.
    /// </summary>
    internal async Task<IntelvProFeatureConfigurationsDto> GetIntelvProDeviceFeatureConfigOffline(Guid deviceId)
    {
        if (await CheckToken("GetIntelvProDeviceFeatureConfigOffline"))
        {
            RestResponse response = null;
            // The deviceId goes into the query in its default hyphenated Guid form, the same as in
            // the other GET calls in this file.
            var request = new RestRequest("api/device/GetIntelvProDeviceFeatureConfigOffline" + "?deviceId=" + deviceId);
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
            request.Method = Method.Get;
            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetIntelvProDeviceConfigurationInfo Error:" + ex.Message);
                return null;
            }

            // On success the raw body is logged at information level before it is parsed, so the
            // log also records payloads that later fail to deserialize.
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
            else
            {
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway)
                {
                    throw new Exception();
                }
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// Public, unlike the methods above. It posts the adapter list as one JSON array and returns
    /// true only on 202 Accepted. The 404 throw is gated on GlobalData.IsGatewayActivated rather
    /// than IsGateway, so for the same 404 the adapter and software calls can behave differently
    /// from the device calls above.
    /// </summary>
    public async Task<bool> AddNewAdapters(List<AdapterDto> adaptersToSend)
    {
        if (await CheckToken("AddNewAdapters"))
        {
            RestResponse response = null;
            var request = new RestRequest("api/device/AddNewAdapters", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(adaptersToSend));
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
            request.RequestFormat = DataFormat.Json;
            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("AddNewAdapters Error:" + ex.Message);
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
            return false;
        }
        return false;
    }

    /// <summary>
    /// Posts the software list as a JSON array. This endpoint's success code is 200 OK, not the
    /// Accepted expected by the adapter calls beside it, so these methods cannot share one status
    /// check.
    /// </summary>
    public async Task<bool> InsertDeviceSoftwareData(List<SoftwareDataDto> softwareToSend)
    {
        if (await CheckToken("InsertDeviceSoftwareData"))
        {
            RestResponse response = null;
            var request = new RestRequest("api/device/InsertDeviceSoftwareData", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(softwareToSend));
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
            request.RequestFormat = DataFormat.Json;
            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("InsertDeviceSoftwareData Error:" + ex.Message);
                return false;
            }
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return true;
            }
            if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
            {
                throw new Exception();
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Posts one UpdateAdaptersOffline object rather than a list. It returns true only on 202
    /// Accepted, and a 404 throws while IsGatewayActivated is set.
    /// </summary>
    public async Task<bool> ReNewAdaptersOffline(UpdateAdaptersOffline adaptersOffline)
    {
        if (await CheckToken("ReNewAdaptersOffline"))
        {
            RestResponse response = null;
            var request = new RestRequest("api/device/ReNewAdaptersOffline", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(adaptersOffline));
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
            request.RequestFormat = DataFormat.Json;
            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("ReNewAdapters Error:" + ex.Message);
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
            return false;
        }
        return false;
    }


    /// <summary>
    /// Online form of the adapter renewal: the list goes to api/device/ReNewAdapters as a JSON
    /// array. The result follows the same Accepted-only rule and the same IsGatewayActivated check
    /// on 404 as the offline form.
    /// </summary>
    public async Task<bool> ReNewAdapters(List<AdapterDto> adaptersToRenew)
    {
        if (await CheckToken("ReNewAdapters"))
        {
            RestResponse response = null;
            var request = new RestRequest("api/device/ReNewAdapters", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(adaptersToRenew));
            request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
            request.RequestFormat = DataFormat.Json;
            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("ReNewAdapters Error:" + ex.Message);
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
            return false;
        }
        return false;
    }
}
