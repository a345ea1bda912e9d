using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using welreTix.netcore.Controller.Recognizer.OnvifDiscovery.Interfaces;
using welreTix.netcore.Controller.Recognizer.OnvifDiscovery.Models;

namespace welreTix.netcore.Controller.Recognizer.OnvifDiscovery
{
    /// <summary>
    /// WS-Discovery of ONVIF network video transmitters: a Probe to 239.255.255.250:3702; each
    /// ProbeMatch gives the device's service addresses and scopes (hardware model, manufacturer name).
    /// </summary>
    public class Discovery : IDiscovery
    {
        public async Task Discover(int timeout, Action<DiscoveryDevice> onDeviceDiscovered, CancellationToken cancellationToken = default)
        {
            var messageId = Guid.NewGuid();
            using var udp = new UdpClient(AddressFamily.InterNetwork);
            var probe = Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://schemas.xmlsoap.org/ws/2004/08/addressing\">"
                + "<s:Header><a:Action s:mustUnderstand=\"1\">http://schemas.xmlsoap.org/ws/2005/04/discovery/Probe</a:Action><a:MessageID>uuid:" + messageId + "</a:MessageID>"
                + "<a:ReplyTo><a:Address>http://schemas.xmlsoap.org/ws/2004/08/addressing/role/anonymous</a:Address></a:ReplyTo><a:To s:mustUnderstand=\"1\">urn:schemas-xmlsoap-org:ws:2005:04:discovery</a:To></s:Header>"
                + "<s:Body><Probe xmlns=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\"><d:Types xmlns:d=\"http://schemas.xmlsoap.org/ws/2005/04/discovery\" xmlns:dp0=\"http://www.onvif.org/ver10/network/wsdl\">dp0:NetworkVideoTransmitter</d:Types></Probe></s:Body></s:Envelope>");
            await udp.SendAsync(probe, probe.Length, new IPEndPoint(IPAddress.Parse("239.255.255.250"), 3702));
            using var source = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            source.CancelAfter(timeout);
            while (!source.IsCancellationRequested)
            {
                UdpReceiveResult result;
                try
                {
                    result = await udp.ReceiveAsync(source.Token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (SocketException)
                {
                    continue;
                }
                var device = Parse(Encoding.UTF8.GetString(result.Buffer), messageId);
                if (device != null)
                {
                    onDeviceDiscovered(device);
                }
            }
        }

        public async Task<IEnumerable<DiscoveryDevice>> Discover(int timeout, CancellationToken cancellationToken = default)
        {
            var devices = new List<DiscoveryDevice>();
            await Discover(timeout, device => devices.Add(device), cancellationToken);
            return devices;
        }

        /// <summary>Reads a ProbeMatches answer to the probe; null for anything else.</summary>
        internal static DiscoveryDevice Parse(string xml, Guid messageId)
        {
            try
            {
                var document = XDocument.Parse(xml);
                var relates = document.Descendants().FirstOrDefault(y => y.Name.LocalName == "RelatesTo")?.Value;
                var match = document.Descendants().FirstOrDefault(y => y.Name.LocalName == "ProbeMatch");
                if (match == null || relates == null || !relates.Contains(messageId.ToString()))
                {
                    return null;
                }
                string Read(string name) => match.Descendants().FirstOrDefault(y => y.Name.LocalName == name)?.Value ?? string.Empty;
                var addresses = Read("XAddrs").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var scopes = Read("Scopes").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                string Scope(string key) => scopes.Where(y => y.Contains("onvif://www.onvif.org/" + key + "/"))
                    .Select(y => Uri.UnescapeDataString(y.Substring(y.IndexOf(key + "/") + key.Length + 1))).FirstOrDefault();
                return new DiscoveryDevice
                {
                    XAdresses = addresses,
                    Address = addresses.Select(y => Uri.TryCreate(y, UriKind.Absolute, out var uri) ? uri.Host : null).FirstOrDefault(y => y != null),
                    Types = Read("Types").Split(' ', StringSplitOptions.RemoveEmptyEntries),
                    Model = Scope("hardware"),
                    Mfr = Scope("name") ?? Scope("manufacturer")
                };
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
