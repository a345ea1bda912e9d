using welreTix.netcore.Controller.UPNP;

namespace welreTix.netcore.Controller.Recognizer.FritzBox
{
    /// <summary>
    /// Finds TR-064 internet gateways (FRITZ!Box and alike): an SSDP search for
    /// urn:dslforum-org:device:InternetGatewayDevice:1; the answers of one host are one gateway, whose
    /// description file and TLS port (DeviceInfo GetSecurityPort) are then read.
    /// </summary>
    public class DiscoveryFritzBox : IRecognizer
    {
        private readonly CancellationTokenSource _source = new CancellationTokenSource();

        public InternetGatewayDevice[] Devices { get; set; }
        public bool IsDone { get; set; }

        public void Start()
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    var answers = await UPNPDiscovery.Search("urn:dslforum-org:device:InternetGatewayDevice:1", 4000, _source.Token);
                    var devices = new List<InternetGatewayDevice>();
                    foreach (var host in answers.Where(y => y.Location != null).GroupBy(y => y.From.Address))
                    {
                        var device = new InternetGatewayDevice
                        {
                            Locations = host.Select(y => y.Location).Distinct().ToList(),
                            Server = host.First().Server
                        };
                        device.PreferredLocation = device.Locations.First();
                        device.UPnPDescription = await UPNPDiscovery.Describe(device.PreferredLocation) is UPnPDeviceInfo info
                            ? new UPnPDescription
                            {
                                FriendlyName = info.FriendlyName,
                                DeviceType = info.DeviceType,
                                Manufacturer = info.Manufacturer,
                                PresentationURL = info.PresentationUri,
                                SerialNumber = info.SerialNumber,
                                ModelDescription = Read(info, "modelDescription"),
                                ModelNumber = Read(info, "modelNumber"),
                                ModelURL = Read(info, "modelURL")
                            }
                            : null;
                        try
                        {
                            var port = await new welreTix.netcore.FritzBox.API.DeviceInfoClient(device.PreferredLocation.GetLeftPart(UriPartial.Authority), 3000, null, null).GetSecurityPortAsync();
                            device.SecurityPort = int.TryParse(port.Values.FirstOrDefault(), out int securityPort) ? securityPort : null;
                        }
                        catch (Exception)
                        {
                        }
                        devices.Add(device);
                    }
                    Devices = devices.ToArray();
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

        private static string Read(UPnPDeviceInfo info, string name)
        {
            return info.CustomProperties != null && info.CustomProperties.TryGetValue(name, out var value) ? value : null;
        }
    }

    /// <summary>A gateway that answered the search: where its description files are and which server it named.</summary>
    public class InternetGatewayDevice
    {
        public List<Uri> Locations { get; set; }
        public Uri PreferredLocation { get; set; }
        public string Server { get; set; }
        public int? SecurityPort { get; set; }
        public UPnPDescription UPnPDescription { get; set; }
    }

    public class UPnPDescription
    {
        public string FriendlyName { get; set; }
        public string DeviceType { get; set; }
        public string Manufacturer { get; set; }
        public string PresentationURL { get; set; }
        public string ModelDescription { get; set; }
        public string SerialNumber { get; set; }
        public string ModelNumber { get; set; }
        public string ModelURL { get; set; }
    }
}
