using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RestSharp;
using System.Net;
using welreTix.netcore.Data;

namespace welreTix.netcore.WebAPI
{
    /// <summary>
    /// Deployment job calls: services to start or stop, package process results, the device
    /// identity after the OCR script, the LDAP import source.
    /// </summary>
    public partial class HardwareRestClient
    {
        public async Task<List<ServiceDto>> GetStartServices(Guid deviceId, ServiceStartup startup)
        {
            return await GetJson<List<ServiceDto>>($"api/device/GetStartServices?deviceId={deviceId}&startup={startup}", "GetStartServices");
        }

        public async Task<DeviceDto> GetLdapImportNeedingSourceDevice(Guid deviceId, CancellationToken ct = default)
        {
            return await GetJson<DeviceDto>($"api/device/GetLdapImportNeedingSourceDevice?deviceId={deviceId}", "GetLdapImportNeedingSourceDevice", ct);
        }

        public async Task<bool> SendDevicePackageProcessTask(string taskName, PackageProcessSaveDto processSave)
        {
            return await PostJson<object>($"api/device/SendDevicePackageProcessTask?taskName={Uri.EscapeDataString(taskName ?? string.Empty)}", processSave, "SendDevicePackageProcessTask") != null;
        }

        public async Task<bool> SendDevicePackageProcessTaskResult(PackageProcessSaveDto processSave)
        {
            return await PostJson<object>("api/device/SendDevicePackageProcessTaskResult", processSave, "SendDevicePackageProcessTaskResult") != null;
        }

        public async Task<OcrDataResult> SendDeviceUsageLimitsUpdate(OcrDataResult ocrData, CancellationToken ct = default)
        {
            return await PostJson<OcrDataResult>("api/device/UpdateDeviceUsageLimits", ocrData, "SendDeviceUsageLimitsUpdate", ct);
        }

        private async Task<T> GetJson<T>(string route, string callerName, CancellationToken ct = default) where T : class
        {
            if (!await CheckToken(callerName))
                return null;

            var request = new RestRequest(route);
            request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
            return await ExecuteJson<T>(request, callerName, ct);
        }

        private async Task<T> PostJson<T>(string route, object body, string callerName, CancellationToken ct = default) where T : class
        {
            if (!await CheckToken(callerName))
                return null;

            var request = new RestRequest(route, Method.Post);
            request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
            request.AddJsonBody<string>(JsonConvert.SerializeObject(body));
            request.RequestFormat = DataFormat.Json;
            return await ExecuteJson<T>(request, callerName, ct);
        }

        private async Task<T> ExecuteJson<T>(RestRequest request, string callerName, CancellationToken ct) where T : class
        {
            try
            {
                var response = await _client.ExecuteAsync(request, ct);
                if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Accepted)
                    return null;

                // A call answered without a body (object) counts as done.
                if (string.IsNullOrEmpty(response.Content))
                    return typeof(T) == typeof(object) ? (T)new object() : null;

                return JsonConvert.DeserializeObject<T>(response.Content);
            }
            catch (Exception ex)
            {
                _logger.LogError(callerName + " Error:" + ex.Message);
                return null;
            }
        }
    }
}
