/*
 * Builds a SignalR client connection to UpdateHub under the remote REST client's URL, passes it to
 * InitHub, starts it and returns whether it reached Connected. One 30-second token bounds both the
 * start and a 10 ms polling loop; on expiry without connection it is disposed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;


namespace welreTix.netcore.Instance.Hubs.DataConnectors
{
    public partial class HubConnector
    {
        internal async Task<bool> Start()
        {
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            var connection = new HubConnectionBuilder()
                .WithUrl(GlobalData.remoteRestClient.GetRestClientUrl() + "/UpdateHub", options =>
                    {
                        // The provider blocks on GetAuthToken's Result each time the client asks
                        // for a token.
                        options.AccessTokenProvider = () => Task.FromResult(GlobalData.hardwareRestClient.GetAuthToken().Result.Token);
                        // Only WebSockets and long polling are allowed; Server-Sent Events is
                        // excluded.
                        options.Transports = HttpTransportType.WebSockets | HttpTransportType.LongPolling;
                    })
                    .WithAutomaticReconnect()
                .Build();


            var tokenSource = new CancellationTokenSource();
            // This same token limits StartAsync and the wait loop below, so both together stay
            // within about 30 seconds.
            tokenSource.CancelAfter(TimeSpan.FromSeconds(Convert.ToDouble(30)));
            CancellationToken ct = tokenSource.Token;
            this.InitHub(connection);
            try
            {
                await connection.StartAsync(ct);
            }
            catch(Exception exc)
            {
                // Any start failure, including cancellation at the timeout, is logged and returns
                // false without disposing the connection.
                GlobalData.logger.LogError("start error " + exc.Message);
                return false;
            }

            if (connection.State != HubConnectionState.Connected)
            {
                if (!ct.IsCancellationRequested)
                {
                    // The loop checks at least once and stops when IsAccepted accepts the state or
                    // the token expires.
                    do
                    {
                        await Task.Delay(10);
                        if (IsAccepted(connection.State))
                            break;
                    } while (!ct.IsCancellationRequested);                
                    if (connection.State == HubConnectionState.Connected)
                        return true;
                    else
                    {
                        // Disposal happens only on timeout; if IsAccepted ended the loop with a
                        // state other than Connected, false is returned and the connection is
                        // kept.
                        if (ct.IsCancellationRequested)
                        {
                            try
                            {
                                await connection.DisposeAsync();
                            }
                            catch
                            {
                                // ignored  
                            }
                        }
                    }
                }
                else
                {
                    // Disposal errors are swallowed so false is still returned.
                    try
                    {
                        await connection.DisposeAsync();
                    }
                    catch
                    {
                        // ignored
                    }                       
                }
                return false;
            }
            else
                return true;
        }

        private async Task AddReports()
        {
        }
    }
}
