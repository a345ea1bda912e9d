using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Which TLS versions the device can speak with the backend; the result (GlobalData.TLSInfo) goes with each
    /// heartbeat.
    /// </summary>
    public class TlsConnectionController
    {
        private readonly ILogger<object> _logger;

        public TlsConnectionController(ILogger<object> logger)
        {
            _logger = logger;
        }

        public async Task CheckTlsConnections()
        {
            var result = new Dictionary<string, bool>();
            if (!Uri.TryCreate(GlobalData.sAppUrl, UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttps)
            {
                // A backend without TLS (or none yet) has no TLS versions to report.
                GlobalData.TLSInfo = JsonConvert.SerializeObject(result);
                return;
            }
            foreach (var protocol in new[] { SslProtocols.Tls12, SslProtocols.Tls13 })
            {
                result[protocol.ToString()] = await TryHandshake(uri, protocol);
            }
            GlobalData.TLSInfo = JsonConvert.SerializeObject(result);
            _logger.LogInformation("TLS: " + GlobalData.TLSInfo);
        }

        private async Task<bool> TryHandshake(Uri uri, SslProtocols protocol)
        {
            try
            {
                using var client = new TcpClient();
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                await client.ConnectAsync(uri.Host, uri.Port, timeout.Token);
                using var ssl = new SslStream(client.GetStream());
                await ssl.AuthenticateAsClientAsync(new SslClientAuthenticationOptions { TargetHost = uri.Host, EnabledSslProtocols = protocol }, timeout.Token);
                return ssl.SslProtocol == protocol;
            }
            catch (Exception ex)
            {
                _logger.LogInformation($"TLS {protocol} to {uri.Host}: {ex.Message}");
                return false;
            }
        }
    }
}
