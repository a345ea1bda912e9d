/*
 * Calls the backend's REST API for this device: service info, automated users, power states,
 * backup data, event logs, network inventory, power reports, user names and vPro configuration.
 * Every method except SavePowerState first awaits CheckToken, sends CurrentToken as a bearer
 * header, and runs the request on the shared _client. Each one turns the status code into a bool,
 * a deserialized object, or null. Power states that fail to send are kept in the shared
 * GlobalData.NotSendedPowerstates list, and SavePowerState retries them newest-first. Several
 * methods throw a plain Exception when the server answers 404 in gateway mode.
 */
using System.Net;

using welreTix.netcore.Data;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using RestSharp;

namespace welreTix.netcore.WebAPI;

public partial class HardwareRestClient
{
    /// <summary>
    /// Fetches this device's service info with a GET and returns the deserialized object only on
    /// 200 OK. Any other status, a failed token check, or an exception from the request or from
    /// JSON parsing yields null, with only the exception message logged.
    /// </summary>
    public async Task<ServiceSchein> GetDeviceServiceSchein()
    {
        if (await CheckToken(nameof(GetDeviceServiceSchein)))
        {
            RestRequest request = new RestRequest("api/device/getServiceInfoByDevice");
            request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

            try
            {
                RestResponse response = await _client.ExecuteAsync(request);
                // The status is logged for every completed request, before it is checked.
                _logger.LogInformation(nameof(GetDeviceServiceSchein) + " StatusCode:" + response.StatusCode.ToString());
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    return JsonConvert.DeserializeObject<ServiceSchein>(response.Content);
                else return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(nameof(GetDeviceServiceSchein) + " Error:" + ex.Message);
            }
        }

        return null;
    }

    /// <summary>
    /// Asks the server to reset the passwords of automated users; a completed request returns true
    /// only for 200 OK and false for any other status.
    /// </summary>
    public async Task<bool> UpdateAllAutomatedUserWithRandomPassword()
    {
        if (await CheckToken(nameof(UpdateAllAutomatedUserWithRandomPassword)))
        {
            RestRequest request = new RestRequest("api/device/UpdateAllAutomatedUserWithRandomPassword");
            request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

            try
            {
                RestResponse response = await _client.ExecuteAsync(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    return true;
                else return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(nameof(UpdateAllAutomatedUserWithRandomPassword) + " Error:" + ex.Message);
            }
        }

        return true;
    }

    /// <summary>
    /// Passes all arguments in the query string, and booleans are formatted by interpolation as
    /// True or False. For userName svc, isAdmin true and the default withBackup, the query is
    /// ?userName=svc&amp;isAdmin=True&amp;withBackup=False. A completed request returns true only
    /// for 200 OK.
    /// </summary>
    public async Task<bool> CreateAutomatedRandomUser(string userName, bool isAdmin, bool withBackup = false)
    {
        if (await CheckToken(nameof(CreateAutomatedRandomUser)))
        {
            RestRequest request = new RestRequest("api/device/CreateAutomatedRandomUser" + $"?userName={userName}&isAdmin={isAdmin}&withBackup={withBackup}");
            request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

            try
            {
                RestResponse response = await _client.ExecuteAsync(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    return true;
                else return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(nameof(CreateAutomatedRandomUser) + " Error:" + ex.Message);
            }
        }
        return true;
    }
    
    
    /// <summary>
    /// Works in two modes. A null powerState only retries the queued states, while a non-null one
    /// is timestamped, preceded by a retry of the queue unless offline, and then sent through
    /// GlobalData.Connection.
    /// </summary>
    public async Task<bool> SavePowerState(DeviceDtoWithPowerState powerState, bool offline = false)
    {
        // Nothing on the null path assigns result, so a retry-only call returns false even when
        // every queued entry was delivered.
        bool result = false;

        if (powerState == null)
        {
            if (GlobalData.NotSendedPowerstates.Count > 0)
            {
                // Send in Reverse Order by long running Powerstates(wake up...)
                for (int i = GlobalData.NotSendedPowerstates.Count -1; i >= 0; i--)
                {
                    // Walking from the end lets RemoveAt(i) drop a delivered entry without moving
                    // the ones still to be visited. With three queued entries, index 2 is tried
                    // first, and removing it leaves indexes 0 and 1 unchanged. Entries whose send
                    // returns false stay queued.
                    if (await GlobalData.Connection.SetPowerState(GlobalData.NotSendedPowerstates[i]))
                    {
                        GlobalData.NotSendedPowerstates.RemoveAt(i);
                    }
                }
                // The logged number is what is still unsent after the retry, not how many were
                // delivered.
                _logger.LogInformation("NotSendedPowerStates Sended: " + GlobalData.NotSendedPowerstates.Count);
            }
        }
        else
        {
            _logger.LogInformation($"SetPowerState: {powerState.State}.");
            try
            {
                //PowerState TimeStamp
                if (powerState.State != PowerAction.LOGGEDIN
                    && powerState.State != PowerAction.LOGGEDOFF)
                {
                    // LOGGEDIN and LOGGEDOFF keep the timestamp the caller set. Every other state
                    // is stamped with the current UTC time in Unix seconds, overwriting any value
                    // already there.
                    powerState.TimeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                }

                //Not Synchronized powerstates sending
                if (!offline && GlobalData.NotSendedPowerstates.Count > 0)
                {
                    // Runs only when offline is false and the queue is non-empty, so offline calls
                    // send just the new state. The loop walks backwards for the same reason as the
                    // retry loop in the null branch.
                    for (int i = GlobalData.NotSendedPowerstates.Count - 1; i >= 0; i--)
                    {
                        if (await GlobalData.Connection.SetPowerState(GlobalData.NotSendedPowerstates[i]))
                        {
                            GlobalData.NotSendedPowerstates.RemoveAt(i);
                        }
                    }
                    _logger.LogInformation("NotSendedPowerStates Sended: " + GlobalData.NotSendedPowerstates.Count);
                }



                // Queued states are attempted before the new one, and the method's result reflects
                // only this last send.
                result = await GlobalData.Connection.SetPowerState(powerState);
            }
            catch (Exception ex)
            {
                _logger.LogError("SavePowerState: " + ex);
                // The caught exception is only logged. In gateway mode a new plain Exception
                // carries the failure to the caller; otherwise the method returns false.
                if (GlobalData.IsGatewayActivated)
                {
                    throw new Exception();
                }
            }
        }
        return result;
    }


    /// <summary>
    /// Posts one power state and returns true only for 202 Accepted. On a transport exception, any
    /// other non-Accepted status, or a failed token check, the same object is added to
    /// NotSendedPowerstates and false is returned, which lets SavePowerState retry it later. A 404
    /// while gateway mode is active throws instead and does not queue the entry.
    /// </summary>
    public async Task<bool> SetPowerState(DeviceDtoWithPowerState devices, bool isOffline = false)
    {
        if (await CheckToken(nameof(SetPowerState)))
        {
            // An empty DeviceDto is replaced with this device's id. This changes the caller's
            // object, which is also the instance that may be queued.
            devices.DeviceDto = devices.DeviceDto != Guid.Empty ? devices.DeviceDto : GlobalData.DeviceId;

            // With isOffline set, the path becomes api/device/SetPowerStateByDeviceIdOffline.
            RestRequest request = new RestRequest("api/device/SetPowerStateByDeviceId" + (isOffline ? "Offline" : ""), Method.Post);
            request.RequestFormat = DataFormat.Json;
            request.AddJsonBody(JsonConvert.SerializeObject(devices));
            request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);            

            RestResponse response = null;

            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("SetPowerState: " + ex);

                // The Contains check keeps a state that is already waiting from being added a
                // second time.
                if (!GlobalData.NotSendedPowerstates.Contains(devices))
                {
                    GlobalData.NotSendedPowerstates.Add(devices);
                    _logger.LogInformation("NotSendedPowerState Added!");
                }
                return false;
            }


            // Only 202 Accepted counts as success here; 200 OK falls into the final branch and is
            // queued as a failure.
            if (response.StatusCode == System.Net.HttpStatusCode.Accepted)
                return true;
            else if (response.StatusCode == System.Net.HttpStatusCode.NotFound
                && GlobalData.IsGatewayActivated)
            {
                throw new Exception();
            }
            else
            {
                _logger.LogError("SetPowerState StatusCode: " + response.StatusCode.ToString());
                if (!GlobalData.NotSendedPowerstates.Contains(devices))
                {
                    GlobalData.NotSendedPowerstates.Add(devices);
                    _logger.LogInformation("NotSendedPowerState Added!");
                }
                return false;
            }           
        }


        // Reached only when CheckToken fails; the state is queued exactly as after a failed send.
        _logger.LogError("SetPowerState no Token!");
        if (!GlobalData.NotSendedPowerstates.Contains(devices))
        {
            GlobalData.NotSendedPowerstates.Add(devices);
            _logger.LogInformation("NotSendedPowerState Added!");
        }
        return false;
    }
    /// <summary>
    /// Writes the list as XML to GlobalData.PATH_AGENT_POWERSTATES, replacing any existing file.
    /// Errors are logged and not rethrown, so the caller gets no sign of failure.
    /// </summary>
    private void SavePowerStatesLocal(List<DeviceDtoWithPowerState> powerStatesToSave)
    {
        try
        {
            System.Xml.Serialization.XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(typeof(List<DeviceDtoWithPowerState>));
            var Path = GlobalData.PATH_AGENT_POWERSTATES;
            System.IO.StreamWriter file = new System.IO.StreamWriter(Path);
            writer.Serialize(file, powerStatesToSave);
            file.Close();
        }
        catch (Exception ex)
        {
            _logger.LogError("SavePowerStatesLocal: " + ex);
        }
    }
    /// <summary>
    /// Reads the list written by SavePowerStatesLocal and then deletes the file, whether parsing
    /// succeeded or failed. A stored list is therefore consumed at most once, and an unreadable
    /// file is not tried again. Returns null when the file does not exist or cannot be parsed.
    /// </summary>
    private List<DeviceDtoWithPowerState> LoadPowerStatesLocal()
    {
        List<DeviceDtoWithPowerState> powerstates = null;
        if (File.Exists(GlobalData.PATH_AGENT_POWERSTATES))
        {
            try
            {
                System.Xml.Serialization.XmlSerializer reader = new System.Xml.Serialization.XmlSerializer(typeof(List<DeviceDtoWithPowerState>));
                using System.IO.StreamReader file = new System.IO.StreamReader(GlobalData.PATH_AGENT_POWERSTATES);
                powerstates = (List<DeviceDtoWithPowerState>)reader.Deserialize(file);
                file.Close();
            }
            catch (Exception ex)
            {
                _logger.LogError("LoadPowerStatesLocal: " + ex);
                File.Delete(GlobalData.PATH_AGENT_POWERSTATES);
                return null;
            }
            File.Delete(GlobalData.PATH_AGENT_POWERSTATES);
        }
        return powerstates;
    }

    /// <summary>
    /// Posts a batch of states to the Availability endpoint and returns true only for 202 Accepted.
    /// Unlike SetPowerState, a failed batch is not queued, and every failure path returns false.
    /// </summary>
    public async Task<bool> SetPowerStateForBasicDevices(DeviceDtoWithPowerStates devices)
    {
        if (await CheckToken(nameof(SetPowerStateForBasicDevices)))
        {
            RestRequest request = new RestRequest("api/Availability/SetPowerStateByDeviceIDforBasicDevices", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(devices));
            request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
            request.RequestFormat = DataFormat.Json;

            try
            {
                RestResponse response = await _client.ExecuteAsync(request);
                if (response.StatusCode == System.Net.HttpStatusCode.Accepted)
                    return true;
                else return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(nameof(SetPowerStateForBasicDevices) + " Error:" + ex.Message);
                return false;
            }
        }
        return false;
    }



    /// <summary>
    /// Posts backup data and returns true only for 202 Accepted. Transport exceptions return false.
    /// The status check sits outside the try, so a 404 in gateway mode throws out to the caller.
    /// </summary>
    public async Task<bool> InsertEvoltBackupData(EvoltBackupData backupData)
    {
        if (await CheckToken(nameof(InsertEvoltBackupData)))
        {
            RestResponse response = null;


            RestRequest request = new RestRequest("api/device/InsertEvoltBackupData", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(backupData));
            request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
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

            // Any status other than 202, or a 404 outside gateway mode, ends in false.
            if (response.StatusCode == System.Net.HttpStatusCode.Accepted)
                return true;

            else if (response.StatusCode == System.Net.HttpStatusCode.NotFound
                && GlobalData.IsGatewayActivated)
                throw new Exception();

            return false;
        }
        return false;
    }
    /// <summary>
    /// Posts backup settings and, on 200 OK, returns the server's settings object parsed from the
    /// body. Other statuses, a failed token check or a transport exception give null. Parsing is
    /// outside the try, so malformed JSON throws to the caller, as does a 404 in gateway mode.
    /// </summary>
    public async Task<DeviceBackupSettingsDto> InsertDeviceBackupSettings(DeviceBackupSettingsDto settingsData)
    {
        if (await CheckToken(nameof(InsertDeviceBackupSettings)))
        {
            RestResponse response = null;

            RestRequest request = new RestRequest("api/device/InsertDeviceBackupData", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(settingsData));
            request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
            request.RequestFormat = DataFormat.Json;

            try
            {
                response = await _client.ExecuteAsync(request);
                // The status is logged for every completed request, before any branching on it.
                _logger.LogInformation(nameof(InsertDeviceBackupSettings) + " HttpStatusCode: " + response.StatusCode);
            }
            catch (Exception ex)
            {
                _logger.LogError(nameof(InsertDeviceBackupSettings) + " Error:" + ex.Message);
                return null;
            }

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
                return JsonConvert.DeserializeObject<DeviceBackupSettingsDto>(response.Content);

            else if (response.StatusCode == System.Net.HttpStatusCode.NotFound
                && GlobalData.IsGatewayActivated)
                throw new Exception();

            return null;
        }
        return null;
    }
    /// <summary>
    /// Posts an event log entry and returns true only for 202 Accepted. A 404 with gateway mode
    /// active throws to the caller, because the check is outside the try.
    /// </summary>
    public async Task<bool> InsertWindowsEventLogData(WindowsEventLog eventlogData)
    {
        if (await CheckToken(nameof(InsertWindowsEventLogData)))
        {
            RestResponse response = null;


            RestRequest request = new RestRequest("api/device/InsertWindowsEventLog", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(eventlogData));
            request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
            request.RequestFormat = DataFormat.Json;

            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError(nameof(InsertWindowsEventLogData) + " Error:" + ex.Message);
                return false;
            }

            if (response.StatusCode == System.Net.HttpStatusCode.Accepted)
                return true;
            else if (response.StatusCode == System.Net.HttpStatusCode.NotFound
                && GlobalData.IsGatewayActivated)
            {
                throw new Exception();
            }

            return false;
        }
        return false;
    }

    /// <summary>
    /// Posts to the Offline event-log endpoint and returns true only for 202 Accepted. It uses
    /// GlobalData.IsGateway rather than IsGatewayActivated in its 404 check. Any exception raised
    /// inside the try is logged under the online method's name and the method returns false.
    /// </summary>
    public async Task<bool> InsertWindowsEventLogDataOffline(WindowsEventLog eventlogData)
    {
        if (await CheckToken(nameof(InsertWindowsEventLogDataOffline)))
        {
            RestRequest request = new RestRequest("api/device/InsertWindowsEventLogOffline", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(eventlogData));
            request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
            request.RequestFormat = DataFormat.Json;

            try
            {
                RestResponse response = await _client.ExecuteAsync(request);
                if (response.StatusCode == System.Net.HttpStatusCode.Accepted)
                    return true;
                else if (response.StatusCode == System.Net.HttpStatusCode.NotFound
                    && GlobalData.IsGateway)
                    throw new Exception();
                else return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(nameof(InsertWindowsEventLogData) + " Error:" + ex.Message);
            }
        }
        return false;
    }
    /// <summary>
    /// Overwrites the DTO's identity fields with values from GlobalData before posting, so values
    /// set by the caller are not sent. A completed request counts as success only for 200 OK.
    /// </summary>
    public async Task<bool> InsertNetworkInventoryData(NetworkInventoryDto inventoryDto)
    {
        if (await CheckToken(nameof(InsertNetworkInventoryData)))
        {
            inventoryDto.DeviceId = GlobalData.DeviceId;
            inventoryDto.ResellerId = GlobalData.ResellerId;


            // A missing customer or mandant id is sent as Guid.Empty rather than null.
            inventoryDto.CustomerId = !GlobalData.CustomerId.HasValue ?
                Guid.Empty : GlobalData.CustomerId.Value;

            inventoryDto.MandantId = !GlobalData.MandantId.HasValue ?
                Guid.Empty : GlobalData.MandantId.Value;

            inventoryDto.GroupId = GlobalData.GroupId;
            // Unix seconds do not depend on the offset, so DateTimeOffset.Now gives the same value
            // here as UtcNow would.
            inventoryDto.InsertDate = DateTimeOffset.Now.ToUnixTimeSeconds();

            RestRequest request = new RestRequest("api/device/InsertNetworkInventory", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(inventoryDto));
            request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
            request.RequestFormat = DataFormat.Json;

            try
            {
                RestResponse response = await _client.ExecuteAsync(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    return true;
                else if (response.StatusCode == System.Net.HttpStatusCode.NotFound
                    && GlobalData.IsGatewayActivated)
                    throw new Exception();
                else return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(nameof(InsertNetworkInventoryData) + ":" + ex.Message);
            }
        }
        return false;
    }
    /// <summary>
    /// Posts a power report and returns true only for 200 OK. A transport exception returns false.
    /// A 404 throws when either IsGatewayActivated or IsGateway is set, and because this check is
    /// outside the try, the exception reaches the caller.
    /// </summary>
    public async Task<bool> InsertDevicePowerReport(DevicePowerReportDto powerReportDto)
    {
        if (await CheckToken(nameof(InsertDevicePowerReport)))
        {

            RestResponse response = null;


            RestRequest request = new RestRequest("api/device/InsertDevicePowerReport", Method.Post);
            request.AddJsonBody(JsonConvert.SerializeObject(powerReportDto));
            request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
            request.RequestFormat = DataFormat.Json;

            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError(nameof(InsertDevicePowerReport) + ":" + ex.Message);
                return false;
            }

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
                return true;
            else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                // Gateway fuer TCP
                if (GlobalData.IsGatewayActivated
                    || GlobalData.IsGateway)
                {
                    throw new Exception();
                }
            }

            // Covers a 404 outside gateway mode and any other non-200 status.
            return false;
        }
        return false;
    }

    /// <summary>
    /// Requests the user names for GlobalData.DeviceId and returns the parsed list on 200 OK, or
    /// null otherwise. Exceptions raised inside the try, including JSON parse errors, are logged
    /// and give null.
    /// </summary>
    public async Task<List<UserNameDto>> GetUsernames()
    {
        if (await CheckToken(nameof(GetUsernames)))
        {
            RestRequest request = new RestRequest("api/device/GetUsernamesForDevice?" + $"deviceId={GlobalData.DeviceId.ToString()}");
            request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

            try
            {
                RestResponse response = await _client.ExecuteAsync(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    return JsonConvert.DeserializeObject<List<UserNameDto>>(response.Content);
                else if (response.StatusCode == System.Net.HttpStatusCode.NotFound
                    && GlobalData.IsGatewayActivated)
                    throw new Exception();
                else return null;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetUserNames Error:" + ex.Message);
                return null;
            }
        }
        return null;
    }
    /// <summary>
    /// Fetches this device's vPro configuration. A transport failure returns null, and on 200 OK
    /// the raw body is logged at information level before parsing. Parsing has its own try, so
    /// malformed JSON also gives null. A 404 in gateway mode throws to the caller, and every other
    /// status returns null.
    /// </summary>
    public async Task<IntelvProDeviceConfigurationInfoDto> GetIntelvProDeviceConfigurationInfo()
    {
        if (await CheckToken(nameof(GetIntelvProDeviceConfigurationInfo)))
        {
            RestResponse response = null;

            RestRequest request = new RestRequest("api/device/GetIntelvProDeviceConfigurationInfo");
            request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError(nameof(GetIntelvProDeviceConfigurationInfo) + " Error:" + ex.Message);
                return null;
            }

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                _logger.LogInformation(nameof(GetIntelvProDeviceConfigurationInfo) + response.Content);
                try
                {
                    return JsonConvert.DeserializeObject<IntelvProDeviceConfigurationInfoDto>(response.Content);
                }
                catch (Exception ex)
                {
                    _logger.LogError(nameof(GetIntelvProDeviceConfigurationInfo) + " Error:" + ex.Message);
                    return null;
                }
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.NotFound
                && GlobalData.IsGatewayActivated)
                throw new Exception();
            else return null;
        }
        return null;
    }

    /// <summary>
    /// Follows the same flow as GetIntelvProDeviceConfigurationInfo, except that it asks for the
    /// configuration of targetDeviceId, passed in the query string, rather than this device's own.
    /// </summary>
    public async Task<IntelvProDeviceConfigurationInfoDto> GetIntelvProDeviceConfigurationInfoByGateway(Guid targetDeviceId)
    {
        if (await CheckToken(nameof(GetIntelvProDeviceConfigurationInfoByGateway)))
        {
            RestResponse response = null;

            // ToString on a Guid gives the hyphenated form, which is safe to use in a URL without
            // escaping.
            RestRequest request = new RestRequest("api/device/GetIntelvProDeviceConfigurationInfoByGateway" +
                $"?deviceId={targetDeviceId.ToString()}");
            request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError(nameof(GetIntelvProDeviceConfigurationInfoByGateway) + " Error:" + ex.Message);
                return null;
            }

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                _logger.LogInformation(nameof(GetIntelvProDeviceConfigurationInfoByGateway) + response.Content);
                try
                {
                    return JsonConvert.DeserializeObject<IntelvProDeviceConfigurationInfoDto>(response.Content);
                }
                catch (Exception ex)
                {
                    _logger.LogError(nameof(GetIntelvProDeviceConfigurationInfoByGateway) + " Error:" + ex.Message);
                    return null;
                }
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.NotFound
                && GlobalData.IsGatewayActivated)
                throw new Exception();
            else return null;
        }
        return null;
    }
}
