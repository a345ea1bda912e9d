/*
 * Wraps a set of authenticated REST calls to a remote server. Most members follow one pattern:
 * await CheckToken with the method's own name, then build a RestSharp request whose Authorization
 * header carries CurrentToken.Token as a bearer token. The request runs on the shared _client, and
 * the HTTP status code is mapped to a return value. POST methods send a Newtonsoft-serialized body
 * and most treat 202 Accepted as success, while GET methods deserialize the body on 200 OK.
 * Exceptions thrown while executing a request are caught and logged through _logger, and the
 * method returns a fallback value instead of throwing, so callers see failure only through the
 * result.
 */
using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.Data.RemoteObjects.Files;
using welreTix.netcore.DeviceInfo.Reports;
using welreTix.netcore.Enum;
using welreTix.netcore.Data.RemoteObjects.SNMPDevice;
using welreTix.netcore.Data.Vault;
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
        /// Posts the room update to api/remote/EndRoom. Returns false only when CheckToken fails;
        /// once the request is built, every path below returns true, including a caught exception.
        /// </summary>
        public async Task<bool> EndRoom(UpdateRoom room)
        {
            if (await CheckToken(nameof(EndRoom)))
            {
                var request = new RestRequest("api/remote/EndRoom", Method.Post);
                request.AddHeader("Content-Type", "application/json");
                // CurrentToken is read only after CheckToken has returned true; every request in
                // this class sets the bearer header this same way.
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;
                // The room is serialized with Newtonsoft before being handed to AddJsonBody, as
                // every POST body in this class is.
                request.AddJsonBody(Newtonsoft.Json.JsonConvert.SerializeObject(room));
                try
                {
                    var resp = _client.Execute(request);
                    if (resp.StatusCode == HttpStatusCode.Accepted) return true;
                    else if(resp.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGateway)
                    {
                        throw new Exception();
                    }
                    return true;
                }
                catch (Exception e)
                {
                    _logger.LogError("EndRoom Error:" + e.Message);
                    return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Asks the server whether a session exists for this device and task. A 200 OK gives the
        /// deserialized UserResponseData and a 204 NoContent gives a new empty UserResponseData.
        /// Any other status, a failed token check, an execution exception or unparseable JSON gives
        /// null. This lets callers tell "no session data" apart from "call failed".
        /// </summary>
        public async Task<UserResponseData> CheckSessionBackGround(Guid taskId)
        {
            if (await CheckToken(nameof(CheckSessionBackGround)))
            {
                // The device id is read from GlobalData.DeviceId at call time; only the task id
                // comes from the caller.
                var request = new RestRequest($"api/remote/CheckSessionForDevice?deviceId={GlobalData.DeviceId}&taskId={taskId}", Method.Get);
                RestResponse resp = null;
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.RequestFormat = DataFormat.Json;
                try
                {
                    resp = _client.Execute(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("CheckSessionBackGround Error:" + e.Message);
                    return null;
                }
                if (resp is not null)
                {
                    // Only OK and NoContent produce a non-null result; any other status falls
                    // through to the final return null without being logged.
                    if (resp.StatusCode == HttpStatusCode.OK || resp.StatusCode == HttpStatusCode.NoContent)
                    {
                        if (resp.StatusCode == HttpStatusCode.OK)
                        {
                            try
                            {
                                return JsonConvert.DeserializeObject<UserResponseData>(resp.Content);
                            }
                            catch (Exception)
                            {

                                return null;
                            }
                        }
                        else
                        {
                            return new UserResponseData();
                        }
                    }
                }
            }
            return null;
        }

        internal List<DrivePermission> GetPermissions(string drivername, Guid taskId)
        {
            return null;
        }

        /// <summary>
        /// Posts the Guid list as a JSON array to api/reports/GetBaseDevices. A 200 response gives
        /// the deserialized ReportInfoData list, 204 gives an empty list, and any other status logs
        /// the code and returns null.
        /// </summary>
        internal async Task<List<ReportInfoData>> GetBaseDevices(List<Guid> enumerable)
        {
            if (await CheckToken(nameof(GetBaseDevices)))
            {
                var request = new RestRequest($"api/reports/GetBaseDevices", Method.Post);
                RestResponse resp = null;
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(Newtonsoft.Json.JsonConvert.SerializeObject(enumerable));
                request.RequestFormat = DataFormat.Json;
                try
                {
                    resp = _client.Execute(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("GetRoom Error:" + e.Message);
                    return null;
                }
                // Deserialization here is not wrapped in its own try/catch, so malformed JSON on a
                // 200 response propagates out of the method as an exception.
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<List<ReportInfoData>>(resp.Content);
                }
                else if (resp.StatusCode == HttpStatusCode.NoContent)
                {
                    return new List<ReportInfoData>();
                }
                else
                {
                    _logger.LogError("GetRoom: StatusCode: " + resp.StatusCode.ToString());
                    _logger.LogError("GetRoom: NULL");

                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Posts the report list to api/reports/SendBasicReports. Only 202 Accepted counts as
        /// success; any other status returns false without logging.
        /// </summary>
        internal async Task<bool> SendBasicReports(List<BasicDeviceReportRequest> resp)
        {
            if (await CheckToken(nameof(SendBasicReports)))
            {
                var request = new RestRequest($"api/reports/SendBasicReports", Method.Post);
                RestResponse rsp = null;
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(Newtonsoft.Json.JsonConvert.SerializeObject(resp));
                request.RequestFormat = DataFormat.Json;
                try
                {
                    rsp = _client.Execute(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("GetRoom Error:" + e.Message);
                    return false;
                }
                if (rsp.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Posts the DTO to api/basicdevice/UpdateBasicDeviceFromGateway. A 202 Accepted returns
        /// true.
        /// </summary>
        internal async Task<bool> UpdateBasicDeviceData(UpDateBasicDeviceDto dto)
        {
            if (await CheckToken(nameof(UpdateBasicDeviceData)))
            {
                var request = new RestRequest($"api/basicdevice/UpdateBasicDeviceFromGateway", Method.Post);
                RestResponse rsp = null;
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(Newtonsoft.Json.JsonConvert.SerializeObject(dto));
                request.RequestFormat = DataFormat.Json;
                try
                {
                    rsp = _client.Execute(request);
                }
                catch (Exception e)
                {
                    // The whole exception, including its stack trace, is logged here, not just the
                    // message as in the other methods.
                    _logger.LogError("UpdateBasicDeviceFromGateway:" + e?.ToString());
                    return false;
                }
                if (rsp.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }

                // Any status other than 202 is logged together with the response body before the
                // method returns false.
                _logger.LogError("UpdateBasicDeviceData StatusCode " + rsp.StatusCode.ToString() + "Content: " + rsp.Content);
            }

            return false;

        }

        /// <summary>
        /// Builds the GetUserForRemote query from a string array. Element 0 is sent as the device
        /// id without any parsing. Element 1 is sent as the user id only when it parses as a Guid;
        /// otherwise Guid.Empty is sent. Example: {"d1", "x"} yields
        /// deviceId=d1&amp;userId=00000000-0000-0000-0000-000000000000. The art value defaults to
        /// All and is sent by its enum name.
        /// </summary>
        internal async Task<BaseRemoteModel> GetDeviceToSend(string[] ids, ArtOfProgrammingType art = ArtOfProgrammingType.All)
        {
            // An empty array gives a null dId, which interpolates as an empty deviceId value; a
            // null array makes FirstOrDefault throw ArgumentNullException.
            var dId = ids.FirstOrDefault();
            string uId;
            if (ids.Length > 1 && Guid.TryParse(ids[1], out var id))
            {
                // The parsed Guid is discarded and the string is sent as given.
                uId = ids[1];
            }
            else
            {
                uId = Guid.Empty.ToString();
            }


            if (await CheckToken(nameof(GetDeviceToSend)))
            {
                var request = new RestRequest($"api/remote/GetUserForRemote?deviceId={dId}&userId={uId}&art={art.ToString()}", Method.Get);
                RestResponse resp = null;
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddHeader("Content-Type", "application/json");
                request.RequestFormat = DataFormat.Json;
                try
                {
                    resp = _client.Execute(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("GetRoom Error:" + e.Message);
                    return null;
                }
                // Only 200 OK yields a model; other statuses, and JSON that fails to deserialize,
                // return null without logging.
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<BaseRemoteModel>(resp.Content);
                    }
                    catch
                    {

                        return null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Stricter counterpart of GetDeviceToSend. idsData must hold exactly two strings that both
        /// parse to non-empty Guids; otherwise null is returned without calling CheckToken or the
        /// server. Example: {deviceGuid, Guid.Empty.ToString()} is rejected here, whereas
        /// GetDeviceToSend would send it. The art value is always All.
        /// </summary>
        internal async Task<BaseRemoteModel> GetUser(string[] idsData)
        {
            if (idsData != null && idsData.Length == 2 &&
                Guid.TryParse(idsData[0], out var deviceId) &&
                Guid.TryParse(idsData[1], out var userId) && userId != Guid.Empty && deviceId != Guid.Empty)
            {

                if (await CheckToken(nameof(GetUser)))
                {
                    var request = new RestRequest($"api/remote/GetUserForRemote?deviceId={deviceId}&userId={userId}&art={ArtOfProgrammingType.All.ToString()}", Method.Get);
                    RestResponse resp = null;
                    request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                    request.AddHeader("Content-Type", "application/json");
                    request.RequestFormat = DataFormat.Json;
                    try
                    {
                        // Awaits ExecuteAsync rather than calling the blocking Execute that most
                        // methods here use.
                        resp = await _client.ExecuteAsync(request);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError("GetRoom Error:" + e.Message);
                        return null;
                    }
                    if (resp.StatusCode == HttpStatusCode.OK)
                    {
                        try
                        {
                            return JsonConvert.DeserializeObject<BaseRemoteModel>(resp.Content);
                        }
                        catch
                        {

                            return null;
                        }
                    }
                    else
                    {
                        // Logs the status code plus RestSharp's ErrorMessage when one is set,
                        // which holds any error RestSharp recorded on the response.
                        _logger.LogError($"{resp.StatusCode}" + " " + (resp.ErrorMessage != null ? resp.ErrorMessage : ""));
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Calls the same endpoint as GetUser but with caller-supplied strings. These are placed in
        /// the query as given, and the device is sent under the key basicDeviceId instead of
        /// deviceId. Non-OK statuses are logged and return null.
        /// </summary>
        internal async Task<BaseRemoteModel> GetWithQueryAsync(string basicDeviveID, string userID, string artType)
        {
            if (await CheckToken(nameof(GetWithQueryAsync)))
            {
                var request = new RestRequest($"api/remote/GetUserForRemote?basicDeviceId={basicDeviveID}&userId={userID}&art={artType}", Method.Get);
                RestResponse resp = null;
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddHeader("Content-Type", "application/json");
                request.RequestFormat = DataFormat.Json;
                try
                {
                    resp = await _client.ExecuteAsync(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("GetUserForRemote Error:" + e.Message);
                    return null;
                }
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<BaseRemoteModel>(resp.Content);
                    }
                    catch
                    {

                        return null;
                    }
                }
                else
                {
                    _logger.LogError("GetUserForRemote StatusCode: " + resp.StatusCode.ToString());
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Posts the warn limit list to api/gateway/InsertWarnLimits. A 202 Accepted returns true;
        /// any other status is logged and returns false.
        /// </summary>
        internal async Task<bool> UpdateWarnLimitList(List<WarnLimitBase> report)
        {
            if (await CheckToken(nameof(UpdateWarnLimitList)))
            {
                var request = new RestRequest($"api/gateway/InsertWarnLimits", Method.Post);
                RestResponse resp = null;
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddHeader("Content-Type", "application/json");
                request.AddJsonBody(Newtonsoft.Json.JsonConvert.SerializeObject(report));
                request.RequestFormat = DataFormat.Json;
                try
                {
                    resp = _client.Execute(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("UpdateWarnLimitList:" + e.Message);
                    return false;
                }
                if (resp.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                _logger.LogError("status " + resp.StatusCode.ToString());
            }

            return false;
        }

        /// <summary>
        /// Fetches warn limits for one service of a basic device, and the result has three
        /// meanings. A 200 response gives the deserialized DTO. A 204 response, an exception or bad
        /// JSON gives null. Any other status, or a failed token check, gives a new empty
        /// WarnLimitListDto, so a null test separates 204 from server errors.
        /// </summary>
        internal async Task<WarnLimitListDto> GetWarnLimitsForBasicDevice(Guid deviceId, Guid serviceId, ArtOfProgrammingType art)
        {
            if (await CheckToken(nameof(GetWarnLimitsForBasicDevice)))
            {
                var request = new RestRequest($"api/gateway/GetWarnLimitsForBasicDevice?deviceId={deviceId}&serviceId={serviceId}&art={art.ToString()}", Method.Get);
                RestResponse resp = null;
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddHeader("Content-Type", "application/json");
                request.RequestFormat = DataFormat.Json;
                try
                {
                    resp = _client.Execute(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("GetRoom Error:" + e.Message);
                    return null;
                }
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<WarnLimitListDto>(resp.Content);
                    }
                    catch
                    {

                        return null;
                    }
                }
                else if (resp.StatusCode == HttpStatusCode.NoContent)
                {
                    return null;
                }
                else
                {
                    return new WarnLimitListDto();
                }
            }
            return new WarnLimitListDto();
        }

        /// <summary>
        /// Uses the same three-way mapping as GetWarnLimitsForBasicDevice, but returns a TimeModel.
        /// A 200 response deserializes the body. A 204 response, an exception or bad JSON gives
        /// null. Any other status, or a failed token check, gives a new TimeModel.
        /// </summary>
        internal async Task<TimeModel> GetPlanForBaseDevice(Guid deviceId, Guid serviceId, ArtOfProgrammingType art)
        {
            if (await CheckToken(nameof(GetPlanForBaseDevice)))
            {
                var request = new RestRequest($"api/gateway/GetPlanForBaseDevice?deviceId={deviceId}&serviceId={serviceId}&art={art.ToString()}", Method.Get);
                RestResponse resp = null;
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddHeader("Content-Type", "application/json");
                request.RequestFormat = DataFormat.Json;
                try
                {
                    resp = _client.Execute(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("GetRoom Error:" + e.Message);
                    return null;
                }
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<TimeModel>(resp.Content);
                    }
                    catch
                    {

                        return null;
                    }
                }
                else if (resp.StatusCode == HttpStatusCode.NoContent)
                {
                    return null;
                }
                else
                {
                    return new TimeModel();
                }
            }
            return new TimeModel();
        }

        /// <summary>
        /// Fetches the SNMP settings and warn limits for one service of a device. Only a 200
        /// response with valid JSON gives a value; every other outcome returns null, and the status
        /// is not logged.
        /// </summary>
        internal async Task<SnmpDataWithWarnlimit> GetNewSettingsForSnmpService(Guid deviceId, Guid sId)
        {
            if (await CheckToken(nameof(GetNewSettingsForSnmpService)))
            {
                var request = new RestRequest($"api/gateway/GetNewSettingsForSnmpService?deviceId={deviceId}&serviceId={sId}", Method.Get);
                RestResponse resp = null;
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddHeader("Content-Type", "application/json");
                request.RequestFormat = DataFormat.Json;
                try
                {
                    resp = _client.Execute(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("GetRoom Error:" + e.Message);
                    return null;
                }
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<SnmpDataWithWarnlimit>(resp.Content);
                    }
                    catch
                    {

                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// SSH counterpart of GetNewSettingsForSnmpService with the same mapping: only a 200
        /// response with valid JSON gives an SSHDataLimit, and everything else gives null.
        /// </summary>
        internal async Task<SSHDataLimit> GetNewSettingsForSshService(Guid deviceId, Guid sId)
        {
            if (await CheckToken(nameof(GetNewSettingsForSshService)))
            {
                var request = new RestRequest($"api/gateway/GetNewSettingsForSshService?deviceId={deviceId}&serviceId={sId}", Method.Get);
                RestResponse resp = null;
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddHeader("Content-Type", "application/json");
                request.RequestFormat = DataFormat.Json;
                try
                {
                    resp = _client.Execute(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("GetRoom Error:" + e.Message);
                    return null;
                }
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<SSHDataLimit>(resp.Content);
                    }
                    catch
                    {

                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches the UserServices for a device and user pair. Only a 200 response with valid JSON
        /// gives a value; every other outcome gives null.
        /// </summary>
        internal async Task<UserServices> GetUserModel(Guid deviceId, Guid userId)
        {
            if (await CheckToken(nameof(GetUserModel)))
            {
                var request = new RestRequest($"api/gateway/GetUserModel?deviceId={deviceId}&userId={userId}", Method.Get);
                RestResponse resp = null;
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddHeader("Content-Type", "application/json");
                request.RequestFormat = DataFormat.Json;
                try
                {
                    resp = _client.Execute(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("GetRoom Error:" + e.Message);
                    return null;
                }
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<UserServices>(resp.Content);
                    }
                    catch
                    {

                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches the settings for one device. A 200 response gives the deserialized DeviceToPing
        /// and a 204 response gives a new empty DeviceToPing. Any other status, an exception, bad
        /// JSON or a failed token check gives null.
        /// </summary>
        internal async Task<DeviceToPing> GetSettings(Guid deviceId)
        {
            if (await CheckToken(nameof(GetSettings)))
            {
                var request = new RestRequest($"api/gateway/GetSettings?deviceId={deviceId}", Method.Get);
                RestResponse resp = null;
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddHeader("Content-Type", "application/json");
                request.RequestFormat = DataFormat.Json;
                try
                {
                    resp = _client.Execute(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("GetRoom Error:" + e.Message);
                    return null;
                }
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<DeviceToPing>(resp.Content);
                    }
                    catch
                    {

                        return null;
                    }
                }
                else
                {
                    if (resp.StatusCode == HttpStatusCode.NoContent)
                    {
                        return new DeviceToPing();
                    }
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Requests the temporary device mapping without parameters. Only a 200 response with valid
        /// JSON returns a TempOrRentDeviceMappingDto; all other outcomes return null, and only
        /// execution exceptions are logged.
        /// </summary>
        public async Task<TempOrRentDeviceMappingDto> GetTempDeviceMapping()
        {
            if (await CheckToken(nameof(GetTempDeviceMapping)))
            {
                var request = new RestRequest("api/device/GetTempDeviceMapping", Method.Get);
                RestResponse resp = null;
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddHeader("Content-Type", "application/json");
                request.RequestFormat = DataFormat.Json;
                try
                {
                    resp = _client.Execute(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("GetTempDeviceMapping Error:" + e.Message);
                    return null;
                }
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<TempOrRentDeviceMappingDto>(resp.Content);
                    }
                    catch (Exception)
                    {

                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            return null;

        }

        /// <summary>
        /// Activates a mapping by its id through a GET request. Success here is 200 OK, not the 202
        /// Accepted that the POST helpers expect. Other statuses are logged and return false, as do
        /// execution exceptions and a failed token check.
        /// </summary>
        public async Task<bool> ActivateTempDeviceMapping(Guid mappingId)
        {
            if (await CheckToken(nameof(ActivateTempDeviceMapping)))
            {
                var request = new RestRequest($"api/device/ActivateTempDeviceMapping?mappingId={mappingId}", Method.Get);
                RestResponse resp = null;
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddHeader("Content-Type", "application/json");
                request.RequestFormat = DataFormat.Json;
                try
                {
                    resp = _client.Execute(request);
                }
                catch (Exception e)
                {
                    _logger.LogError("ActivateTempDeviceMapping Error:" + e.Message);
                    return false;
                }
                if (resp.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else
                {
                    _logger.LogError("ActivateTempDeviceMapping StatusCode : " + resp.StatusCode.ToString());

                    return false;
                }
            }
            return false;
        }
    }
}
