using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using welreTix.netcore.Controller.Recognizer;

namespace welreTix.netcore.Controller.UPNP
{
    /// <summary>
    /// UPnP discovery: an SSDP M-SEARCH to 239.255.255.250:1900, then each answering LOCATION's
    /// description file is read for the device's names, presentation page and services.
    /// </summary>
    public class UPNPDiscovery : IRecognizer
    {
        private readonly CancellationTokenSource _source = new CancellationTokenSource();

        public List<UPnPDeviceInfo> Devices { get; set; } = new List<UPnPDeviceInfo>();
        public bool IsDone { get; set; }

        public void Start()
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    var answers = await Search("ssdp:all", 4000, _source.Token);
                    foreach (var location in answers.Select(y => y.Location).Where(y => y != null).Distinct())
                    {
                        if (_source.IsCancellationRequested)
                        {
                            break;
                        }
                        var device = await Describe(location);
                        if (device != null)
                        {
                            Devices.Add(device);
                        }
                    }
                }
                catch (Exception)
                {
                }
                IsDone = true;
            });
        }

        public void Stop()
        {
            _source.Cancel();
        }

        /// <summary>Sends an M-SEARCH for the target and gathers the answers' headers for the given time.</summary>
        internal static async Task<List<SsdpAnswer>> Search(string target, int milliseconds, CancellationToken token)
        {
            var answers = new List<SsdpAnswer>();
            using var udp = new UdpClient(AddressFamily.InterNetwork);
            var request = Encoding.ASCII.GetBytes("M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nMAN: \"ssdp:discover\"\r\nMX: 2\r\nST: " + target + "\r\n\r\n");
            await udp.SendAsync(request, request.Length, new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900));
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(milliseconds);
            while (!timeout.IsCancellationRequested)
            {
                try
                {
                    var result = await udp.ReceiveAsync(timeout.Token);
                    var headers = Encoding.ASCII.GetString(result.Buffer).Split("\r\n").Skip(1)
                        .Select(y => y.Split(':', 2)).Where(y => y.Length == 2)
                        .GroupBy(y => y[0].Trim().ToUpperInvariant()).ToDictionary(y => y.Key, y => y.First()[1].Trim());
                    answers.Add(new SsdpAnswer
                    {
                        From = result.RemoteEndPoint,
                        Location = headers.TryGetValue("LOCATION", out var location) && Uri.TryCreate(location, UriKind.Absolute, out var uri) ? uri : null,
                        Server = headers.TryGetValue("SERVER", out var server) ? server : null,
                        Headers = headers
                    });
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (SocketException)
                {
                }
            }
            return answers;
        }

        /// <summary>Reads the description file at location; null when it cannot be read.</summary>
        internal static async Task<UPnPDeviceInfo> Describe(Uri location)
        {
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(4) };
                string xml = await client.GetStringAsync(location);
                var root = XDocument.Parse(xml).Root;
                XNamespace ns = root.Name.Namespace;
                var device = root.Element(ns + "device");
                if (device == null)
                {
                    return null;
                }
                string Read(string name) => device.Element(ns + name)?.Value;
                var baseUri = Uri.TryCreate(root.Element(ns + "URLBase")?.Value, UriKind.Absolute, out var urlBase) ? urlBase : location;
                var services = device.Descendants(ns + "service").Select(y => y.Element(ns + "serviceType")?.Value).Where(y => y != null).ToList();
                var controls = device.Descendants(ns + "service").Select(y => y.Element(ns + "controlURL")?.Value).Where(y => y != null)
                    .Select(y => new Uri(baseUri, y).ToString()).ToList();
                string presentation = Read("presentationURL");
                string deviceType = Read("deviceType");
                return new UPnPDeviceInfo
                {
                    Url = location.ToString(),
                    FriendlyName = Read("friendlyName"),
                    Manufacturer = Read("manufacturer"),
                    SerialNumber = Read("serialNumber"),
                    DeviceType = deviceType,
                    DeviceVersion = int.TryParse(deviceType?.Split(':').LastOrDefault(), out int version) ? version : 0,
                    PresentationUri = presentation != null ? new Uri(baseUri, presentation).ToString() : null,
                    InfoXML = xml,
                    RootDevice = Read("UDN"),
                    Services = string.Join(";", services),
                    FunctionsUrl = string.Join(";", controls),
                    CustomProperties = device.Elements().Where(y => !y.HasElements).GroupBy(y => y.Name.LocalName).ToDictionary(y => y.Key, y => y.First().Value)
                };
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>An SSDP answer's sender and headers.</summary>
    public class SsdpAnswer
    {
        public IPEndPoint From { get; set; }
        public Uri Location { get; set; }
        public string Server { get; set; }
        public Dictionary<string, string> Headers { get; set; }
    }

    /// <summary>A UPnP device as its description file tells it.</summary>
    public class UPnPDeviceInfo
    {
        public string Url { get; set; }
        public string FriendlyName { get; set; }
        public string Manufacturer { get; set; }
        public string SerialNumber { get; set; }
        public string DeviceType { get; set; }
        public int DeviceVersion { get; set; }
        public string PresentationUri { get; set; }
        public string InfoXML { get; set; }
        public string RootDevice { get; set; }
        public string Services { get; set; }
        public string FunctionsUrl { get; set; }
        public Dictionary<string, string> CustomProperties { get; set; }
    }
}
