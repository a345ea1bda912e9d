/*
 * Wraps RestClient so each ExecuteAsync call is cancelled after a fixed number of seconds, given
 * as the constructor's token argument; for example, 30 gives a 30-second limit.
 */
using RestSharp;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace welreTix.netcore.WebAPI
{
    class RestClientWithToken : RestClient
    {
        private int cancellationTokenTime;
        internal RestClientWithToken(string baseUrl, int token) : base(baseUrl)
        {
            this.cancellationTokenTime = token;
        }
        public async Task<RestResponse> ExecuteAsync(RestRequest rest)
        {
            var cts = new CancellationTokenSource();
            cts.CancelAfter(new System.TimeSpan(0, 0, this.cancellationTokenTime));
            return await base.ExecuteAsync(rest, cts.Token);
        }
    }
}
