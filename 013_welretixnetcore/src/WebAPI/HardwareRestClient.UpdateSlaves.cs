using System.Net;
using RestSharp;
using welreTix.netcore.Data;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.WebAPI
{
    public partial class HardwareRestClient
    {
        /// <summary>
        /// Sends the gateway's slave devices whose address changed (new IP found by their MAC).
        /// </summary>
        public async Task<bool> UpdateSlaves(List<SlaveDeviceDto> slaves)
        {
            if (await CheckToken("UpdateSlaves"))
            {
                RestRequest request = new("api/gateway/UpdateSlaves", Method.Post);
                request.AddParameter("application/json;charset=utf-8", JsonConvert.SerializeObject(slaves), ParameterType.RequestBody);
                request.AddHeader("Authorization", "Bearer " + CurrentToken.Token);
                try
                {
                    RestResponse response = await _client.ExecuteAsync(request);
                    return response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Accepted;
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateSlaves Error:" + ex.Message);
                    return false;
                }
            }
            return false;
        }
    }
}
