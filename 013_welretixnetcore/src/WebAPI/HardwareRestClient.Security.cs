/*
 * Sends authenticated requests to the management server's api/Gateway, api/device, api/Device,
 * api/watcher and api/bsi endpoints and turns each response into a typed result. Every public
 * method follows the same sequence: await CheckToken, build a RestRequest with a relative path,
 * attach the bearer header from CurrentToken, run it through the shared _client, then map the
 * status code to a deserialized object, a bool, null or an empty list. The methods share _client,
 * _logger, CurrentToken and the process-wide GlobalData values. Several methods throw a plain
 * Exception when the server answers 404 while GlobalData.IsGatewayActivated is set, so callers
 * must handle that as well as null or false. Most methods treat only 200 as success, but
 * UpdateDevice and SendHeartBeatForBasicDevices require 202.
 */
using welreTix.netcore.Controller.RustDeskController;
using welreTix.netcore.Controller.RustDeskController.Models;
using welreTix.netcore.Data;
using welreTix.netcore.Data.Dto.Gateway;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.Enum;
using welreTix.netcore.Controller;
using welreTix.netcore.Data.Dto;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RestSharp;
using System.IO.Ports;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DataFormat = RestSharp.DataFormat;

namespace welreTix.netcore.WebAPI
{
    public partial class HardwareRestClient
    {
        /// <summary>
        /// Get the gateway configurations from the management server.
        /// </summary>
        /// <param name="withFullProperties">Indicates whether the full gateway properties should be loaded.</param>
        /// <param name="ct">The cancellation token.</param>
        /// <returns>The list of gateway configurations.</returns>
        public async Task<List<GatewayConfiguration>> GetGatewayConfigurationsAsync(bool withFullProperties = false, CancellationToken ct = default)
        {
            // The token check runs before the device id check, so a missing token is reported even
            // when the device id is also empty; either failure returns an empty list without
            // sending a request.
            if (!await CheckToken(nameof(GetGatewayConfigurationsAsync)))
            {
                _logger.LogWarning("Gateway configurations could not be retrieved because no valid token is available.");
                return new List<GatewayConfiguration>();
            }

            // A device id equal to Guid.Empty is rejected locally, so no request is ever sent
            // without a concrete device id in the body.
            if (GlobalData.DeviceId == Guid.Empty)
            {
                _logger.LogWarning("Gateway configurations could not be retrieved because the device identifier is empty.");
                return new List<GatewayConfiguration>();
            }

            var request = new RestRequest("api/Gateway/GetGatewayConfigurations");
            request.Method = Method.Post;

            var requestDto = new GetGatewayConfigurationsRequestDto
            {
                DeviceId = GlobalData.DeviceId,
                WithFullProperties = withFullProperties
            };

            // The DTO is serialized with Newtonsoft.Json before it is attached, so the body text
            // follows Newtonsoft's property naming rather than the client's own serializer
            // settings.
            request.AddJsonBody(JsonConvert.SerializeObject(requestDto));
            // CurrentToken is read only after CheckToken returned true; the same ordering holds in
            // every method of this class.
            request.AddHeader("Authorization", $"Bearer {CurrentToken!.Token}");

            try
            {
                _logger.LogInformation(
                    "Requesting gateway configurations for device {DeviceId}. With full properties: {WithFullProperties}.",
                    requestDto.DeviceId,
                    requestDto.WithFullProperties);

                // The cancellation token is passed to the request, so cancelling ct aborts the
                // HTTP call and ends up in the OperationCanceledException handler below.
                var response = await _client.ExecuteAsync(request, ct);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // A body that is null, empty or only whitespace, for example "   ", counts as
                    // no data and yields an empty list instead of reaching the deserializer.
                    if (string.IsNullOrWhiteSpace(response.Content))
                    {
                        _logger.LogWarning(
                            "The gateway configuration request for device {DeviceId} returned an empty response.",
                            requestDto.DeviceId);
                        return new List<GatewayConfiguration>();
                    }

                    _logger.LogInformation(
                        "Gateway configurations for device {DeviceId} were retrieved successfully.",
                        requestDto.DeviceId);

                    // A body holding the JSON literal null deserializes to null, and the
                    // null-coalescing fallback turns that into an empty list, so this branch never
                    // returns null.
                    return JsonConvert.DeserializeObject<List<GatewayConfiguration>>(response.Content)
                        ?? new List<GatewayConfiguration>();
                }

                // Any status other than 200 lands here, including other 2xx codes; for example a
                // 204 No Content is logged as a failure and returns an empty list.
                _logger.LogWarning(
                    "Gateway configuration request for device {DeviceId} failed with status code {StatusCode}.",
                    requestDto.DeviceId,
                    response.StatusCode);

                return new List<GatewayConfiguration>();
            }
            catch (OperationCanceledException)
            {
                // This handler must stay ahead of the general catch: otherwise cancellation would
                // be swallowed and reported as an empty list instead of reaching the caller.
                _logger.LogInformation(
                    "Gateway configuration request for device {DeviceId} was canceled.",
                    requestDto.DeviceId);
                throw;
            }
            catch (Exception ex)
            {
                // Transport and deserialization errors are both caught here. Together with the
                // paths above, the method either returns a non-null list or rethrows cancellation.
                _logger.LogError(
                    ex,
                    "An error occurred while retrieving gateway configurations for device {DeviceId}.",
                    requestDto.DeviceId);
                return new List<GatewayConfiguration>();
            }
        }

        /// <summary>
        /// Returns null when the token check fails, when the OS or architecture has no agent
        /// mapping, when the status is not 200, or when the request or deserialization throws.
        /// </summary>
        public async Task<AgentVersionState>? GetAgentProduktVersion(AgentPackageType agentPackageType, CancellationToken ct = default)
        {
            var check = await CheckToken("GetAgentProduktVersion");
            if (check)
            {
                var request = new RestRequest("api/device/GetAgentProduktVersion");
                request.Method = Method.Post;

                var dto = new GetAgentProduktVersionDto();

                dto.PackageType = agentPackageType;

                // Every Windows host is reported as AgentOsType.Windows10. An OS value outside the
                // three cases returns null before any request is built.
                switch (GlobalData.CurrentOS)
                { 
                    case OSType.Windows:
                        dto.OsType = AgentOsType.Windows10; break;
                    case OSType.Linux:
                        dto.OsType = AgentOsType.Linux; break;
                    case OSType.MacOS:
                        dto.OsType = AgentOsType.MacOS; break;
                    default:
                        return null;
                }

                // Maps the detected architecture onto the agent runtime type; for example a
                // Windows host on Arm64 sends OsType Windows10 with RuntimeTye ARM64. Unknown
                // architectures return null.
                switch (GlobalData.DeviceArchitecture)
                { 
                    case ArchitectureEnum.X64: dto.RuntimeTye  = AgentRuntimeType.x64; break; 
                    case ArchitectureEnum.X86: dto.RuntimeTye = AgentRuntimeType.x86; break;
                    case ArchitectureEnum.Arm: dto.RuntimeTye = AgentRuntimeType.ARM; break; 
                    case ArchitectureEnum.Arm64: dto.RuntimeTye = AgentRuntimeType.ARM64; break;
                    default: return null; 
                 }


                request.AddJsonBody(JsonConvert.SerializeObject(dto));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");

                RestResponse? response = null;

                try
                {
                    response = await _client.ExecuteAsync(request, ct);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // The whole response body is written to the information log before
                        // deserialization, so its size in the log grows with the payload.
                        _logger.LogInformation("DeserializeObject<GetAgentVersionState>(response.Content) \n" + response.Content);
                        // Deserialization runs inside the try, so malformed JSON is logged by the
                        // catch below and returns null instead of propagating.
                        return JsonConvert.DeserializeObject<AgentVersionState>(response.Content);
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetAgentProduktVersion Error:" + ex.Message);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// No device id is placed in the path, query or body; the request carries only the bearer
        /// header. Returns null on a failed token check, a non-200 status or any exception.
        /// </summary>
        public async Task<RustDeskServerConfig>? GetRustDeskConfigByDeviceId(CancellationToken ct = default)
        {
            var check = await CheckToken("GetRustDeskConfigByDeviceId");
            if (check)
            {
                var request = new RestRequest("api/device/GetRustDeskConfigByDeviceId");
                request.Method = Method.Get;

                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");

                RestResponse? response = null;

                try
                {
                    response = await _client.ExecuteAsync(request, ct);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        _logger.LogInformation("DeserializeObject<RustDeskServerConfig>(response.Content) \n" + response.Content);
                        // Deserialization sits inside the try, so a body that does not parse is
                        // logged by the catch and yields null.
                        return JsonConvert.DeserializeObject<RustDeskServerConfig>(response.Content);
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetRustDeskServerConfig Error:" + ex.Message);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the deserialized plan on 200 and null on a failed token check, transport
        /// exception or other status, except that 404 with an activated gateway throws.
        /// </summary>
        public async Task<SpdEmergencyPlanDto> SendSPDalert()
        {
            var check = await CheckToken("SendSPDalert");

            if (check)
            {
                RestResponse? response = null;

                var request = new RestRequest("api/device/SPDDetect", Method.Get);

                request.AddHeader("Authorization", $"Bearer {CurrentToken!.Token}");
                request.RequestFormat = DataFormat.Json;

                try
                {
                    // No cancellation token is passed here, so this call runs until the client's
                    // own timeout or completion.
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("SendTDTalert Error:" + ex.Message);
                    return null;
                }

                // Deserialization is outside the try block, so malformed JSON in a 200 response
                // propagates to the caller as an exception instead of returning null.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<SpdEmergencyPlanDto>(response.Content);
                }
                else
                {
                    _logger.LogError("SendTDTalert :" + response.StatusCode.ToString());
                    // A 404 while the gateway is activated throws a bare Exception, which callers
                    // can tell apart from the null returned for every other non-200 status.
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
        /// Behaves exactly like SendSPDalert, including the 404 throw and the unguarded
        /// deserialization, but calls the SPDDetectSecondPhase endpoint.
        /// </summary>
        public async Task<SpdEmergencyPlanDto> SendSPDalertSecondPhase()
        {
            var check = await CheckToken("SendSPDalertSecondPhase");

            if (check)
            {
                RestResponse? response = null;

                var request = new RestRequest("api/device/SPDDetectSecondPhase", Method.Get);

                request.AddHeader("Authorization", $"Bearer {CurrentToken!.Token}");
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("SendTDTalert Error:" + ex.Message);
                    return null;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return JsonConvert.DeserializeObject<SpdEmergencyPlanDto>(response.Content);
                }
                else
                {
                    _logger.LogError("SendTDTalert :" + response.StatusCode.ToString());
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
        /// Returns the deserialized plan on 200 and null otherwise; unlike the two alert methods
        /// above it never throws on 404 and does not log non-200 statuses.
        /// </summary>
        public async Task<SpdEmergencyPlanDto>? SendTDTalertOffline(Guid deviceId)
        {
            var check = await CheckToken("SendTDTalertOffline");

            if (check)
            {
                RestResponse? response = null;

                // The Guid is formatted in its default hyphenated form, so the query reads id=
                // followed by 32 hex digits in groups of 8-4-4-4-12.
                var request = new RestRequest("api/device/TDTDetectOffline?id=" + deviceId.ToString(), Method.Get);

                request.AddHeader("Authorization", $"Bearer {CurrentToken!.Token}");
                request.RequestFormat = DataFormat.Json;


                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("SendTDTalert Error:" + ex.Message);
                    return null;
                }


                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Deserialization is not guarded, so a malformed 200 body throws to the
                    // caller.
                    return JsonConvert.DeserializeObject<SpdEmergencyPlanDto>(response.Content);
                }
            }
            return null;

        }

        /// <summary>
        /// The JSON text is escaped and appended to the query string, so its length is bounded
        /// by URL limits. Only status 200
        /// counts as success.
        /// </summary>
        public async Task<bool>? UpdateDeviceSecurityInfoJson(string json)
        {
            var check = await CheckToken("UpdateDeviceSecurityInfoJson");
            if (check)
            {
                RestResponse? response = null;

                // Uri.EscapeDataString percent-encodes every reserved character, so {"a":1}
                // travels as %7B%22a%22%3A1%7D. A null json throws ArgumentNullException here,
                // before the try block, so it reaches the caller.
                var request = new RestRequest("api/device/UpdateDeviceSecurityInfoJson?json=" + Uri.EscapeDataString(json), Method.Get);

                request.AddHeader("Authorization", $"Bearer {CurrentToken!.Token}");
                request.RequestFormat = DataFormat.Json;


                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateDeviceSecurityInfoJson Error:" + ex.Message);
                    return false;
                }


                // Only transport exceptions are caught; there is no 404 throw in this method, so
                // every failure ends as false.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
            }

            return false;


        }

        public async Task<bool>? SendSecurityState(SecurityState securityData)
        {
            var check = await CheckToken("SendSecurityState");

            if (check)
            {
                // Only SecurityStates is set; any other property of the DTO keeps its default
                // value in the serialized body.
                var dto = new AdditionalFieldsDto()
                {
                    SecurityStates = securityData
                };

                RestResponse? response = null;

                var request = new RestRequest("api/Device/InsertOrUpdateAdditionalFields", Method.Post);
                request.AddJsonBody(JsonConvert.SerializeObject(dto));
                request.AddHeader("Authorization", $"Bearer {CurrentToken!.Token}");
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    // The whole exception, including its stack trace, is concatenated into the
                    // message, unlike the other methods that log only ex.Message.
                    _logger.LogError("SendSecurityState: " + ex);
                    return false;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return true;
                }
                else
                {
                    // A 404 while the gateway is activated throws; any other non-200 status
                    // returns false.
                    if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    return false;
                }
            }

            return false;

        }

        /// <summary>
        /// Returns true only on 202 Accepted; a 200 OK from this endpoint counts as failure and
        /// returns false.
        /// </summary>
        public async Task<bool>? UpdateDevice(DeviceUpdateModel model)
        {

            if (await CheckToken("UpdateDevice"))
            {
                var request = new RestRequest("api/watcher/UpdateDevice");
                request.Method = Method.Post;

                request.AddHeader("Authorization", $"Bearer {CurrentToken!.Token}");
                request.AddJsonBody(JsonConvert.SerializeObject(model));
                request.RequestFormat = DataFormat.Json;

                RestResponse? response = null;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateDevice Error:" + ex.Message);
                    return false;
                }

                // Success is 202 Accepted, not 200 as in most methods of this class.
                if (response != null && response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                else
                {
                    // The 404-with-activated-gateway case throws; every other status, and a failed
                    // token check, yields false.
                    if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    return false;
                }
            }

            return false;

        }

        /// <summary>
        /// Posts the whole list of heartbeat entries in one request; the outcome is a single bool
        /// for the batch, true only on 202 Accepted.
        /// </summary>
        public async Task<bool> SendHeartBeatForBasicDevices(List<HeadHeartBeatData> devices)
        {

            if (await CheckToken(nameof(SendHeartBeatForBasicDevices)))
            {
                var request = new RestRequest("api/Device/SetHeartbeatDatabybasicdevices");
                request.Method = Method.Post;

                request.AddHeader("Authorization", $"Bearer {CurrentToken!.Token}");
                request.AddJsonBody(JsonConvert.SerializeObject(devices));
                request.RequestFormat = DataFormat.Json;

                RestResponse? response = null;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("SendHeartBeatForBasicDevices Error:" + ex.Message);
                    return false;
                }

                // Like UpdateDevice, success requires 202 Accepted, and a 404 with the gateway
                // activated throws.
                if (response != null && response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                else
                {
                    if (response != null && response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    return false;
                }
            }

            return false;

        }

        /// <summary>
        /// Posts the given device and returns the server's list of matching devices; null covers a
        /// failed token check, a transport error, a parse error and a non-200 status.
        /// </summary>
        public async Task<List<DeviceDto>>? GetMatchingDevices(DeviceDto device)
        {
            var check = await CheckToken("GetMatchingDevices");

            if (check)
            {
                RestResponse? response = null;

                var request = new RestRequest("api/device/GetMatchingDevices");
                request.Method = Method.Post;

                request.AddHeader("Authorization", $"Bearer {CurrentToken!.Token}");
                request.AddJsonBody(JsonConvert.SerializeObject(device));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetMatchingDevice Error:" + ex.Message);
                    return null;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // Deserialization has its own try, so a body that does not parse is logged and
                    // returns null rather than throwing.
                    try
                    {
                        return JsonConvert.DeserializeObject<List<DeviceDto>>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetMatchingDevice Error:" + ex.Message);
                        return null;
                    }
                }
                else
                {
                    // The 404 check runs before the log call, so a 404 with the gateway activated
                    // throws without writing the status-code log entry.
                    if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    _logger.LogError("GetMatchingDevices StatusCode: " + response.StatusCode.ToString());

                    return null;
                }

            }

            return null;
        }

        /// <summary>
        /// Follows the same pattern as GetMatchingDevices: post the configuration, parse a list on
        /// 200 with guarded deserialization, null otherwise, throw on 404 when the gateway is
        /// activated.
        /// </summary>
        public async Task<List<BSIQueElementDto>>? GetBsiQueElementsByCategory(BsiDeviceConfiguration bsiConfig)
        {
            var check = await CheckToken("GetBsiQueElementsByCategory");

            if (check)
            {
                RestResponse? response = null;

                var request = new RestRequest("api/bsi/GetBsiQueElementsByCategory");
                request.Method = Method.Post;

                request.AddHeader("Authorization", $"Bearer {CurrentToken!.Token}");
                request.AddJsonBody(JsonConvert.SerializeObject(bsiConfig));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetBsiQueElementsByCategory Error:" + ex.Message);
                    return null;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        // A 200 response whose body is JSON null also returns null, so callers
                        // cannot tell an empty answer from a failure.
                        return JsonConvert.DeserializeObject<List<BSIQueElementDto>>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetBsiQueElementsByCategory Error:" + ex.Message);
                        return null;
                    }
                }
                else
                {
                    if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    _logger.LogError("GetBsiQueElementsByCategory StatusCode: " + response.StatusCode.ToString());
                    return null;
                }


            }

            return null;
        }

        /// <summary>
        /// Returns the parsed license on 200, null on a failed token check, transport error, parse
        /// error or other status, and throws on 404 when the gateway is activated.
        /// </summary>
        public async Task<CustomerThirdpartyLicenseDto>? GetCustomerThirdpartyLicense(CustomerThirdpartyLicenseType licenseType)
        {
            var check = await CheckToken("GetCustomerThirdpartyLicense");

            if (check)
            {
                RestResponse? response = null;

                // Enum.ToString puts the member name in the query, not its numeric value; a value
                // with no defined member would be sent as its number.
                var request = new RestRequest("api/device/GetCustomerThirdpartyLicense?licenseType=" + licenseType.ToString());
                request.Method = Method.Get;

                request.AddHeader("Authorization", $"Bearer {CurrentToken!.Token}");

                try
                {
                    response = await _client.ExecuteAsync(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetCustomerThirdpartyLicense Error:" + ex.Message);
                    return null;
                }

                // The status is logged at information level on every completed request, so a
                // failing status appears twice, once here and once as an error below.
                _logger.LogInformation("GetCustomerThirdpartyLicense StatusCode: " + response.StatusCode.ToString());

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        return JsonConvert.DeserializeObject<CustomerThirdpartyLicenseDto>(response.Content);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("GetCustomerThirdpartyLicense Error:" + ex.Message);
                        return null;
                    }
                }
                else
                {
                    if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    _logger.LogError("GetCustomerThirdpartyLicense StatusCode: " + response.StatusCode.ToString());
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true only on 200; transport errors and other statuses return false, and 404 with
        /// an activated gateway throws.
        /// </summary>
        public async Task<bool> SetBsiDeviceStatus(BsiDeviceStatus bsiStatus)
        {
            var check = await CheckToken("SetBsiDeviceStatus");

            if (check)
            {
                RestResponse? response = null;

                var request = new RestRequest("api/bsi/SetBsiDeviceStatus");
                request.Method = Method.Post;

                request.AddHeader("Authorization", $"Bearer {CurrentToken!.Token}");
                request.AddJsonBody(JsonConvert.SerializeObject(bsiStatus));
                request.RequestFormat = DataFormat.Json;

                try
                {
                    response = await _client.ExecuteAsync(request);

                }
                catch (Exception ex)
                {
                    _logger.LogError("SetBsiDeviceStatus Error:" + ex.Message);
                    return false;
                }

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                       return true;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("SetBsiDeviceStatus Error:" + ex.Message);
                        return false;
                    }
                }
                else
                {
                    // The throw happens before the error log, so that 404 case is not logged by
                    // this method.
                    if (response.StatusCode == HttpStatusCode.NotFound && GlobalData.IsGatewayActivated)
                    {
                        throw new Exception();
                    }
                    _logger.LogError("SetBsiDeviceStatus StatusCode: " + response.StatusCode.ToString());
                    return false;
                }
            }

            return false;
        }

        public async Task<ClientUiSettingsDto> GetUiSettings(Guid deviceId)
        {
            var settings = new ClientUiSettings();

            settings.DisableMainWindow = false;
            settings.DisableCreateTickets = false;
            settings.DisableOpenSettings = false;

            // Returns null when the token check fails, the status is not 200 or the request
            // throws; only a 200 response produces a settings object.
            var check = await CheckToken("GetUiSettings");

            if (check)
            {

                var request = new RestRequest("api/device/GetClientUiSettings?deviceId=" + deviceId.ToString());
                request.Method = Method.Get;

                request.AddHeader("Authorization", $"Bearer {CurrentToken!.Token}");

                try
                {
                    // No cancellation token is passed, so this request cannot be cancelled by the
                    // caller.
                    var response = await _client.ExecuteAsync(request);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // Deserialization is inside the try, so a malformed body is logged and
                        // falls through to the null return below.
                        return JsonConvert.DeserializeObject<ClientUiSettingsDto>(response.Content);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("GetUiSettings Error:" + ex.Message);
                }
            }

            return null;

        }

    }
}
