/*
 * Sends device data to the server and reads device settings back from it, for a device named by an
 * explicit Guid or by GlobalData.DeviceId. Each method builds one RestSharp request, sends it
 * through the shared _client and turns the HTTP status into a bool, object, list or int. Every
 * method except SendFiles and GetAssignmentModelOffline first awaits CheckToken with its own name
 * and only then reads CurrentToken.Token for the Bearer header, so CheckToken must run before
 * CurrentToken is used. Exceptions thrown while sending are logged through _logger and become
 * false, null or -4. Every method except SendFiles and TriggerDeviceSettingsConfigurationCode
 * rethrows a 404 as a plain Exception when GlobalData.IsGateway is set.
 */
using welreTix.netcore.Data;
using welreTix.netcore.WebAPI;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.Data.RemoteObjects.BackGroundModels;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace welreTix.netcore.WebAPI
{
    public partial class HardwareRestClient
    {
        /// <summary>
        /// Posts the script list as JSON without calling CheckToken and without an Authorization
        /// header. Only 202 Accepted counts as success; every other status, 404 included, gives
        /// false, and no gateway exception is raised here.
        /// </summary>
        internal async Task<bool> SendFiles(List<ScriptModel> scripts)
        {
            RestRequest request = new RestRequest("api/device/SetFile", Method.Post);
            // The body is JSON text that Newtonsoft produces from the whole list, so an empty list
            // is sent as an empty JSON array.
            request.AddJsonBody(JsonConvert.SerializeObject(scripts));
            request.RequestFormat = DataFormat.Json;
            RestResponse response = null;
            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("UpdateAdaptersOffline Error:" + ex.Message);
                return false;
            }
            // The endpoint must answer 202; a 200 from the server would still make this method
            // return false.
            if (response.StatusCode == HttpStatusCode.Accepted)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports changed adapters for the local device; returns true only on 202, false when the
        /// token check or the send fails.
        /// </summary>
        internal async Task<bool> UpdateAdaptersOffline(List<AdapterDto> updatedAdapters)
        {
            if (await CheckToken("UpdateAdaptersOffline"))
            {
                RestRequest request = new RestRequest("api/device/UpdateAdaptersOffline", Method.Post);
                RestResponse response = null;

                // The device id comes from GlobalData.DeviceId rather than from a parameter, so
                // adapters are always filed under this process's own device.
                request.AddJsonBody(JsonConvert.SerializeObject(new UpdateAdaptersOffline
                {
                    Adapters = updatedAdapters,
                    DeviceId = GlobalData.DeviceId
                }));
                // Read only after CheckToken has returned true, because that call is what gates
                // this method.
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateAdaptersOffline Error:" + ex.Message);
                    return false;
                }
                // Success here is 202 Accepted, the same as SendFiles and AddNewAdaptersOffline,
                // while most other methods in this class expect 200.
                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                // The throw sits outside the try block, so the exception reaches the caller
                // instead of turning into false.
                if (GlobalData.IsGateway && response != null && response.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new Exception();
                }
                return false;

            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Posts the serial and id with no CheckToken call and no Authorization header. Returns the
        /// deserialized model on 200, and null on a send error, a parse error or any other status
        /// except a gateway 404.
        /// </summary>
        public async Task<AssigmentModel> GetAssignmentModelOffline(string deviceSerial, Guid deviceId)
        {
            RestResponse response = null;
            RestRequest request = new RestRequest("api/device/GetAssigmentModelOffline", Method.Post);

            request.AddJsonBody(JsonConvert.SerializeObject(new AssigmentOfflineModel
            {
                DeviceId = deviceId,
                Serial = deviceSerial
            }));

            try
            {
                response = await _client.ExecuteAsync(request);
            }
            catch (Exception ex)
            {
                _logger.LogError("GetAssignmentModelOffline Error:" + ex.Message);
                return null;
            }
            if (response.StatusCode == HttpStatusCode.OK)
            {
                try
                {
                    // A body that does not parse is logged and gives null, just like a failed
                    // request, so callers cannot tell the two apart.
                    return JsonConvert.DeserializeObject<AssigmentModel>(response.Content);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetAssignmentModelOffline Error:" + ex.Message);
                    return null;
                }
            }
            else
            {
                // When not running as a gateway, a 404 falls through to the null below.
                if (GlobalData.IsGateway && response != null && response.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new Exception();
                }
                return null;
            }

        }


        /// <summary>
        /// Asks whether a session exists for the device and task. Returns a parsed object on 200,
        /// an empty object on 204, and null on errors or other statuses. The ids go into the query
        /// string through Guid.ToString.
        /// </summary>
        public async Task<UserResponseData> CheckSessionBackGroundOffline(Guid deviceId, Guid taskId)
        {

            if (await CheckToken("CheckSessionBackGroundOffline"))
            {
                RestRequest request = new RestRequest("api/remote/CheckSessionForDevice?deviceId=" + deviceId.ToString() + "&taskId=" + taskId.ToString(), Method.Get);
                RestResponse response = null;

                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("CheckSessionBackGround Error:" + ex.Message);
                    return null;
                }

                // The nested checks let only 200 and 204 return an object; any other status drops
                // to the gateway check below.
                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.NoContent)
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            try
                            {
                                // Unlike the other parse steps in this class, a failure here is
                                // not logged; null comes back silently.
                                return JsonConvert.DeserializeObject<UserResponseData>(response.Content);
                            }
                            catch
                            {
                                return null;
                            }
                        }
                        else
                        {
                            // A new, empty UserResponseData stands for "no session data", so
                            // callers can tell it apart from the null used for failures.
                            return new UserResponseData();
                        }
                    }
                }
                // The response null check repeats the one above; non-gateway 404s and all other
                // statuses end in null.
                if (GlobalData.IsGateway && response != null && response.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new Exception();
                }
                return null;

            }
            else
            {
                return null;
            }

            
        }


        /// <summary>
        /// Get Watcher from Server
        /// </summary>
        /// <returns>Json-String via server</returns>
        public async Task<string> GetWatcherOffline(Guid deviceId)
        {
            
            // Fetches the monitoring settings as a raw JSON string. A failed token check or send
            // gives null; the log text says GetUserNames even though this method fetches watcher
            // settings.
            if (await CheckToken("GetWatcherOffline"))
            {
                RestRequest request = new RestRequest($"api/report/GetMonitoringSettingsJson?deviceGuid=" + deviceId.ToString(), Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                RestResponse response = null;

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
                        // The server returns a JSON-encoded string, and deserializing it as string
                        // removes one layer of quoting. For example, the body "\"{}\"" yields the
                        // text {}.
                        return JsonConvert.DeserializeObject<string>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetUserNames Error:" + ex.Message);
                        return null;
                    }
                }
                else
                {
                    if (response.StatusCode == HttpStatusCode.NoContent)
                    {
                        // On 204 this returns the four-character text null, which
                        // JsonConvert.SerializeObject(null) produces, rather than a C# null.
                        // Callers can therefore tell "no settings" apart from a failure, which
                        // returns a real null.
                        return JsonConvert.SerializeObject(null);
                    }
                    if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway)
                    {
                        throw new Exception();
                    }
                    return null;
                }

            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Wraps the security state with the given device id and posts it. Returns true only on
        /// 200, and false when the token check fails.
        /// </summary>
        internal async Task<bool> SendSecurityStateOffline(SecurityState securityData, Guid deviceId)
        {
            if (await CheckToken("SendSecurityStateOffline"))
            {

                // The server receives an AdditionalFieldsOfflineDto envelope, not the bare
                // SecurityState.
                AdditionalFieldsOfflineDto additionalData = new AdditionalFieldsOfflineDto
                {
                    SecurityStates = securityData,
                    DeviceId = deviceId
                };

                RestResponse response = null;
                RestRequest request = new RestRequest("api/Device/InsertOrUpdateAdditionalFieldsOffline", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(additionalData));
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token); ;
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    // ex.ToString is logged, so the stack trace is written too, not just the
                    // message.
                    _logger.LogError("SendSecurityState: " + ex.ToString());
                    return false;
                }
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
        /// Gets the event log entries for one device. Returns the parsed list on 200 and null in
        /// every failure case except a gateway 404.
        /// </summary>
        public async Task<List<EventLogDataDto>> GetEventlogDataForDeviceOffline(Guid deviceId)
        {
            if (await CheckToken("GetEventlogDataForDeviceOffline"))
            {
                RestResponse response = null;
                RestRequest request = new RestRequest($"api/device/GetEventLogDataForDeviceOffline?deviceId=" + deviceId.ToString(), Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetEventlogDataForDevice: " + ex.Message);
                    return null;
                }
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<List<EventLogDataDto>>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetEventlogDataForDevice: " + ex.Message);
                        return null;
                    }
                }
                else
                {
                    // Every status other than 200 is logged before the gateway check, including
                    // 204, which also ends in null here.
                    _logger.LogError("GetEventlogDataForDevice StatusCode: " + response.StatusCode.ToString());
                    if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway)
                    {
                        throw new Exception();
                    }
                    return null;
                }

            }
            else
            {
                return null;
            }
            
        }

        /// <summary>
        /// Starts a settings configuration by code on the server and returns the integer the server
        /// writes in the body. -4 is the local result for a failed token check, an exception, or
        /// any status other than 200 or 400.
        /// </summary>
        public async Task<int> TriggerDeviceSettingsConfigurationCode(Guid assignmentCode, Guid deviceId)
        {
            if (await CheckToken("TriggerDeviceSettingsConfigurationCode"))
            {
                RestRequest request = new RestRequest("api/device/TriggerDeviceSettingsConfigurationCodeOffline?codeId=" + assignmentCode.ToString() + "&deviceId=" + deviceId.ToString(), Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                try
                {
                    // The whole exchange, including the number conversion, is inside the try
                    // block, so a body that is not a number throws FormatException and is caught,
                    // giving -4.
                    RestResponse response = await _client.ExecuteAsync(request);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // For example, a 200 body of "3" gives 3. Because Convert.ToInt32 returns
                        // 0 for a null string, a missing body gives 0.
                        return Convert.ToInt32(response.Content);
                    }
                    // A 400 still returns the server's number, so the server can report a specific
                    // negative or error code through the body.
                    if (response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        return Convert.ToInt32(response.Content);
                    }
                }
                catch(Exception ex)
                {
                    _logger.LogError("TriggerDeviceSettingsConfigurationCode ERROR:" + ex.Message);
                    return -4;
                }
            }
            // Also reached for a 404; this method has no gateway exception, so a 404 gives -4 even
            // when GlobalData.IsGateway is set.
            return -4;
        }
        /// <summary>
        /// Sends the data string to the server as a GET query parameter. Returns true on 200, and
        /// false on token failure, send failure or any other status apart from a gateway 404.
        /// </summary>
        public async Task<bool> UpdateDeviceAnyDeskData(Guid deviceId, string anyDeskData)
        {
            if (await CheckToken("UpdateDeviceAnyDeskData"))
            {
                RestResponse response = null;
                // The data is appended to the URL as given, so the server receives whatever the
                // caller passed.
                RestRequest request = new RestRequest($"api/device/UpdateDeviceAnyDeskData?deviceID=" + deviceId.ToString() + "&anyDeskData=" + anyDeskData, Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token); ;
                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateDeviceAnyDeskData Error:" + ex);
                    return false;
                }
                // Every response status is written at information level, successful or not.
                _logger.LogInformation("UpdateDeviceAnyDeskData StatusCode: " + response.StatusCode.ToString());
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
        /// Same flow as UpdateDeviceAnyDeskData, apart from the query parameter name and the
        /// cancellation token. The token reaches only ExecuteAsync; CheckToken is awaited without
        /// it.
        /// </summary>
        public async Task<bool> UpdateDeviceRustDeskData(Guid deviceId, string rustDeskData, System.Threading.CancellationToken ct = default)
        {
            if (await CheckToken("UpdateDeviceRustDeskData"))
            {
                RestResponse response = null;
                RestRequest request = new RestRequest($"api/device/UpdateDeviceRustDeskData?deviceID=" + deviceId.ToString() + "&rustDeskData=" + rustDeskData, Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token); ;
                try
                {
                    // Any exception that ExecuteAsync raises, cancellation included, is caught
                    // below and gives false.
                    response = await _client.ExecuteAsync(request, ct);
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateDeviceRustDeskData Error:" + ex);
                    return false;
                }
                _logger.LogInformation("UpdateDeviceRustDeskData StatusCode: " + response.StatusCode.ToString());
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
        /// Posts the signed-in user name for the device. The currentUser value travels in the
        /// CurrentDeviceName field of the payload.
        /// </summary>
        public async Task<bool> UpdateDeviceRemoteUserOffline(string currentUser,Guid deviceId)
        {
            if (await CheckToken("UpdateDeviceRemoteUserOffline"))
            {
                RestResponse response = null;
                RestRequest request = new RestRequest($"api/device/UpdateDeviceRemoteUserNameOffline", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                request.AddJsonBody(JsonConvert.SerializeObject(new CurrentUserOffline
                {
                    DeviceId = deviceId,
                    CurrentDeviceName = currentUser
                }));
                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateDeviceRemoteUseroffline Error:" + ex);
                    return false;
                }
                // Only 200 is success; a failed token check returns false through the fall-through
                // at the end.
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
        /// Registers adapters that are new for the given device and returns true only on 202
        /// Accepted.
        /// </summary>
        internal async Task<bool> AddNewAdaptersOffline(List<AdapterDto> adaptersToSend, Guid deviceId)
        {
            if (await CheckToken("AddNewAdaptersOffline"))
            {
                RestResponse response = null;
                RestRequest request = new RestRequest("api/device/AddNewAdaptersOffline", Method.Post);

                // The parameter deviceId goes into SubDeviceId, while DeviceId always holds
                // GlobalData.DeviceId, so the local device is sent as the parent of the device the
                // adapters belong to.
                request.AddJsonBody(JsonConvert.SerializeObject(new AddNewAdaptersOffline
                {
                    SubDeviceId = deviceId,
                    DeviceId = GlobalData.DeviceId,
                    Adapters = adaptersToSend
                }));
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token); ;
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("AddNewAdaptersDto Error:" + ex.Message);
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
        /// Posts warn limits and returns the server's copy of them parsed from a 200 response. It
        /// returns null on token failure, send failure, parse failure or any other status apart
        /// from a gateway 404.
        /// </summary>
        internal async Task<WarnLimitsDto> UpdateWarnLimitsOffline(WarnLimitsDto warn)
        {
            
            if (await CheckToken("UpdateWarnLimitsOffline"))
            {
                RestResponse response = null;
                // This replaces WarnlimitList on the caller's own object before serializing, so
                // the request always carries an empty list and the caller's instance keeps the
                // empty list after the call.
                warn.WarnlimitList = new List<WarnLimit>();
                RestRequest request = new RestRequest("api/device/InsertWarnLimitsOffline", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(warn));
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token); ;
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateWarnLimits Error:" + ex.Message);
                    return null;
                }
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        // The returned object is a fresh one parsed from the response body, not
                        // the warn instance that was passed in.
                        return JsonConvert.DeserializeObject<WarnLimitsDto>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("UpdateWarnLimits Error:" + ex.Message);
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
            else
            {
                return null;
            }

            
        }

        /// <summary>
        /// Sets the public key of a device for remote desktop connection
        /// </summary>
        public async Task<bool> SetDeviceKeyOffline(string publicKey,Guid deviceId)
        {
            // Stores the device's public key on the server inside a SequenceDevice that has only
            // DeviceId and PublicKey set. Returns true only on 202.
            if (await CheckToken("SetDeviceKeyOffline"))
            {
                RestResponse response = null;

                SequenceDevice device = new SequenceDevice();
                device.DeviceId = deviceId;
                device.PublicKey = publicKey;
                RestRequest request = new RestRequest("api/remote/SetDeviceKeyOffline", Method.Post);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                // The Content-Type header is set explicitly here as well as through AddJsonBody
                // and RequestFormat.
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(JsonConvert.SerializeObject(device));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    // This call is synchronous, so CheckToken is the only await in the method.
                    response = _client.Execute(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("SetDeviceKey: " + ex);
                    return false;
                }

                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                // Every status other than 202 is logged as an error before the gateway check.
                _logger.LogError("SetDeviceKey StatusCode: " + response.StatusCode.ToString());
                if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway)
                {
                    throw new Exception();
                }
                return false;

            }
            return false;

            
        }

        /// <summary>
        /// Lists the warn limits stored for a device. Returns the parsed list on 200, an empty list
        /// on 204, and null on failures.
        /// </summary>
        public async Task<List<WarnLimitsDto>> GetWarnLimitsForDeviceOffline(Guid deviceId)
        {
            if (await CheckToken("GetWarnLimitsForDeviceOffline"))
            {
                RestResponse response = null;
                RestRequest request = new RestRequest($"api/device/GetWarnLimitsForDeviceOffline?deviceId=" + deviceId.ToString(), Method.Get);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetWarnLimitsForDevice Error:" + ex.Message);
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
                        _logger.LogError("GetWarnLimitsForDevice Error:" + ex.Message);
                        return null;
                    }
                }
                else
                {
                    if (response.StatusCode == HttpStatusCode.NoContent)
                    {
                        // An empty list means the server has no limits for the device, while null
                        // means the request or parse failed, so callers can treat the two
                        // differently.
                        return new List<WarnLimitsDto>();
                    }
                    if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway)
                    {
                        throw new Exception();
                    }
                    return null;
                }

            }
            else
            {
                return null;
            }
        }


        /// <summary>
        /// Converts each USBDeviceInfo into a UsbDeviceDataDto and sends them all in one request.
        /// usbData must not be null, because the loop runs before any try block and would throw to
        /// the caller.
        /// </summary>
        internal async Task<bool> InsertUsbDataListOffline(List<USBDeviceInfo> usbData, Guid deviceId)
        {
            if (await CheckToken("InsertUsbDataListOffline"))
            {
                var usbDataDtos = new List<UsbDeviceDataDto>();
                foreach (var data in usbData)
                {
                    // Manufacturer is filled from ProviderName; Name, Description, UsbDeviceID and
                    // DeviceClass are copied as they are, and each entry gets the given deviceId.
                    var usbDataDto = new UsbDeviceDataDto
                    {
                        DeviceId = deviceId,
                        Name = data.Name,
                        Description = data.Description,
                        UsbDeviceID = data.UsbDeviceID,
                        Manufacturer = data.ProviderName,
                        DeviceClass = data.DeviceClass

                    };
                    usbDataDtos.Add(usbDataDto);
                }
               

                RestResponse response = null;
                // The request uses PATCH and carries the device id in the query string as well as
                // in each item. An empty input list is still sent, as an empty JSON array.
                RestRequest request = new RestRequest("api/device/InsertDeviceUsbDataOffline?deviceId=" + deviceId.ToString(), Method.Patch);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);

                request.AddJsonBody(JsonConvert.SerializeObject(usbDataDtos));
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
                // Only 200 counts as success for this endpoint.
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
    }
}
