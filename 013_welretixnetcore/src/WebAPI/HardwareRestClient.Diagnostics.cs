/*
 * Sends device diagnostics reports, deletes temporary device mappings and looks up deployment
 * mappings through REST calls on the shared _client, adding a bearer token to each request. The
 * diagnostics method takes its token from the caller. The other two first await CheckToken and
 * then read CurrentToken, so that check must run before the header is built. The first two methods
 * log failures and return false. The deployment lookup returns null for call or parsing failures,
 * returns an empty list for non-200 success codes, and throws in every other failure case.
 */
using welreTix.netcore.Data;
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
        /// Returns true only for HTTP 202 Accepted. Any other status, including 200, gives false,
        /// and an exception from Execute is logged and turned into false.
        /// </summary>
        public bool SendDeviceDiagnosticsReport(AuthResponse _token, SendDiagnosticsReportDto _reportData,bool silent = true)
        {
            RestRequest request = new RestRequest("api/Report/SendDeviceDiagnosticsReport", Method.Post);
            string payload = JsonConvert.SerializeObject(_reportData);
            request.AddJsonBody<string>(payload);
            request.AddHeader("Authorization", $"Bearer {_token.Token}");
            request.RequestFormat = DataFormat.Json;

            try
            {
                var response = _client.Execute(request);

                if (response.StatusCode == HttpStatusCode.Accepted)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("SendDeviceDiagnosticsReport Error:" + ex.Message);
                return false;
            }
        }
        public async Task<bool> DeleteTempDeviceMapping(Guid mappingId)
        {
            if (await CheckToken("DeleteTempDeviceMapping"))
            {
                // The mapping id goes in the query string of a GET request, and success is judged
                // only by HTTP 200.
                RestRequest request = new RestRequest($"api/device/DeleteTempDeviceMapping?mappingId={mappingId.ToString()}", Method.Get);
                RestResponse response = null;
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddHeader("Content-Type", "application/json");
                request.RequestFormat = DataFormat.Json;
                try
                {
                    response = _client.Execute(request);
                }
                catch (Exception ex)
                {
                    _logger.LogError("DeleteTempDeviceMapping Error:" + ex.Message);
                    return false;
                }

                // If CheckToken fails or the status is not 200, control falls through to the final
                // false.
                if (response.StatusCode == HttpStatusCode.OK)
                {

                    return true;
                }
            }
            return false;

        }
        internal string GetRestClientUrl()
        {
            // Returns the base URL the shared client was configured with.
            return _client.Options.BaseUrl.ToString();
        }

        /// <summary>
        /// Callers must handle exceptions. A failed token check or an error status throws, with
        /// message "2" used only for HTTP 429 and "1" for every other case.
        /// </summary>
        internal async Task<List<DeploymentMappingDto>> GetDeploymentsFrom(List<Guid> deploymentsId)
        {
            if (await CheckToken("GetDeploymentsFrom"))
            {
                RestRequest request = new RestRequest($"api/report/FindDeploys", Method.Post);
                RestResponse response = null;

                CancellationTokenSource cts = new CancellationTokenSource();
                // Limits the call to five minutes. The catch block checks this source so that a
                // timeout can be told apart from other failures.
                cts.CancelAfter(new TimeSpan(0, 5, 0));
                request.AddHeader("Authorization", $"Bearer {CurrentToken.Token}");
                request.AddHeader("Content-Type", "application/json");
                request.RequestFormat = DataFormat.Json;
                request.AddJsonBody<List<Guid>>(deploymentsId);
                try
                {
                    response = await _client.ExecutePostAsync(request, cts.Token);
                }
                catch (Exception ex)
                {
                    _logger.LogError("DeleteTempDeviceMapping Error:" + ex.Message);
                    // A timeout throws "1", while any other exception raised during the call
                    // returns null.
                    if (cts.Token.IsCancellationRequested)
                    {
                        throw new Exception("1");
                    }
                    return null;
                }


                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        // Content that fails to deserialize also gives null rather than an
                        // exception.
                        return JsonConvert.DeserializeObject<List<DeploymentMappingDto>>(response.Content);
                    }
                    catch (Exception)
                    {
                        return null;
                    }
        
                }
                else
                {
                    // A success code other than 200, for example 204, gives an empty list.
                    if (response.IsSuccessStatusCode)
                    {
                        return new List<DeploymentMappingDto>();
                    } else
                    {
                        if (response.StatusCode == HttpStatusCode.TooManyRequests)
                        {
                            throw new Exception("2");
                        }
                        else
                        {
                            throw new Exception("1");
                        }

                    }

                }
            }
            else
            {
                throw new Exception("1");
            }
        }
    }
}
