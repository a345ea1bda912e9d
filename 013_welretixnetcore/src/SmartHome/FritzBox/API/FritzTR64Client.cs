using System.Net;
using System.Text;
using System.Xml.Linq;

namespace welreTix.netcore.FritzBox.API
{
    /// <summary>
    /// A TR-064 (SOAP) client of one router service: each action is posted to the service's control URL
    /// with the router's credentials (digest authentication), and the answer's arguments come back by name.
    /// </summary>
    public abstract class FritzTR64Client
    {
        private readonly string _url;
        private readonly int _timeout;
        private readonly string _userName;
        private readonly string _password;

        protected FritzTR64Client(string url, int timeout, string userName, string password)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException(nameof(url));
            }
            _url = url.TrimEnd('/');
            _timeout = timeout;
            _userName = userName;
            _password = password;
        }

        protected abstract string ServiceType { get; }

        protected abstract string ControlUrl { get; }

        protected async Task<Dictionary<string, string>> InvokeAsync(string action, params (string Name, string Value)[] arguments)
        {
            var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (_, _, _, _) => true
            };
            if (!string.IsNullOrEmpty(_userName) || !string.IsNullOrEmpty(_password))
            {
                handler.Credentials = new NetworkCredential(_userName ?? string.Empty, _password ?? string.Empty);
            }
            using var client = new HttpClient(handler) { Timeout = TimeSpan.FromMilliseconds(_timeout) };
            string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>"
                + "<u:" + action + " xmlns:u=\"" + ServiceType + "\">"
                + string.Concat(arguments.Select(y => "<" + y.Name + ">" + System.Security.SecurityElement.Escape(y.Value) + "</" + y.Name + ">"))
                + "</u:" + action + "></s:Body></s:Envelope>";
            var request = new HttpRequestMessage(HttpMethod.Post, _url + ControlUrl)
            {
                Content = new StringContent(body, Encoding.UTF8, "text/xml")
            };
            request.Headers.Add("SOAPACTION", ServiceType + "#" + action);
            using var response = await client.SendAsync(request);
            string xml = await response.Content.ReadAsStringAsync();
            response.EnsureSuccessStatusCode();
            var answer = XDocument.Parse(xml).Descendants().FirstOrDefault(y => y.Name.LocalName == action + "Response");
            return answer?.Elements().ToDictionary(y => y.Name.LocalName, y => y.Value) ?? new Dictionary<string, string>();
        }

        /// <summary>Reads the indexed entries count tells of (associated WLAN devices, forwarding entries…).</summary>
        protected async Task<List<Dictionary<string, string>>> InvokeListAsync(string countAction, string entryAction, string indexName)
        {
            var list = new List<Dictionary<string, string>>();
            var count = await InvokeAsync(countAction);
            if (int.TryParse(count.Values.FirstOrDefault(), out int total))
            {
                for (int i = 0; i < total; i++)
                {
                    list.Add(await InvokeAsync(entryAction, (indexName, i.ToString())));
                }
            }
            return list;
        }
    }

    public class DeviceInfoClient : FritzTR64Client
    {
        public DeviceInfoClient(string url, int timeout, string userName, string password) : base(url, timeout, userName, password) { }
        protected override string ServiceType => "urn:dslforum-org:service:DeviceInfo:1";
        protected override string ControlUrl => "/upnp/control/deviceinfo";
        public Task<Dictionary<string, string>> GetDeviceInfoAsync() => InvokeAsync("GetInfo");
        public Task<Dictionary<string, string>> GetSecurityPortAsync() => InvokeAsync("GetSecurityPort");
        public Task<Dictionary<string, string>> GetDeviceLogAsync() => InvokeAsync("GetDeviceLog");
    }

    public class DeviceConfigClient : FritzTR64Client
    {
        public DeviceConfigClient(string url, int timeout, string userName, string password) : base(url, timeout, userName, password) { }
        protected override string ServiceType => "urn:dslforum-org:service:DeviceConfig:1";
        protected override string ControlUrl => "/upnp/control/deviceconfig";
        public Task<Dictionary<string, string>> GetPersistentDataAsync() => InvokeAsync("GetPersistentData");
    }

    public class LANConfigSecurityClient : FritzTR64Client
    {
        public LANConfigSecurityClient(string url, int timeout, string userName, string password) : base(url, timeout, userName, password) { }
        protected override string ServiceType => "urn:dslforum-org:service:LANConfigSecurity:1";
        protected override string ControlUrl => "/upnp/control/lanconfigsecurity";
        public Task<Dictionary<string, string>> GetInfoAsync() => InvokeAsync("GetInfo");
        public Task<Dictionary<string, string>> GetCurrentUserAsync() => InvokeAsync("X_AVM-DE_GetCurrentUser");
    }

    public class AppSetupClient : FritzTR64Client
    {
        public AppSetupClient(string url, int timeout, string userName, string password) : base(url, timeout, userName, password) { }
        protected override string ServiceType => "urn:dslforum-org:service:X_AVM-DE_AppSetup:1";
        protected override string ControlUrl => "/upnp/control/x_appsetup";
    }

    public class Layer3ForwardingClient : FritzTR64Client
    {
        public Layer3ForwardingClient(string url, int timeout, string userName, string password) : base(url, timeout, userName, password) { }
        protected override string ServiceType => "urn:dslforum-org:service:Layer3Forwarding:1";
        protected override string ControlUrl => "/upnp/control/layer3forwarding";
        public Task<Dictionary<string, string>> GetDefaultConnectionServiceAsync() => InvokeAsync("GetDefaultConnectionService");
        public Task<List<Dictionary<string, string>>> GetForwardingEntriesAsync() => InvokeListAsync("GetForwardNumberOfEntries", "GetGenericForwardingEntry", "NewForwardingIndex");
    }

    public class UserInterfaceClient : FritzTR64Client
    {
        public UserInterfaceClient(string url, int timeout, string userName, string password) : base(url, timeout, userName, password) { }
        protected override string ServiceType => "urn:dslforum-org:service:UserInterface:1";
        protected override string ControlUrl => "/upnp/control/userif";
    }

    public class SpeedtestClient : FritzTR64Client
    {
        public SpeedtestClient(string url, int timeout, string userName, string password) : base(url, timeout, userName, password) { }
        protected override string ServiceType => "urn:dslforum-org:service:X_AVM-DE_Speedtest:1";
        protected override string ControlUrl => "/upnp/control/x_speedtest";
        public Task<Dictionary<string, string>> GetInfoAsync() => InvokeAsync("GetInfo");
    }
}

namespace welreTix.netcore.FritzBox.API.LANDevice
{
    public class LANEthernetInterfaceClient : FritzTR64Client
    {
        public LANEthernetInterfaceClient(string url, int timeout, string userName, string password) : base(url, timeout, userName, password) { }
        protected override string ServiceType => "urn:dslforum-org:service:LANEthernetInterfaceConfig:1";
        protected override string ControlUrl => "/upnp/control/lanethernetifcfg";
        public Task<Dictionary<string, string>> GetInfoAsync() => InvokeAsync("GetInfo");
        public Task<Dictionary<string, string>> GetStatisticsAsync() => InvokeAsync("GetStatistics");
    }

    public class LANHostConfigManagementClient : FritzTR64Client
    {
        public LANHostConfigManagementClient(string url, int timeout, string userName, string password) : base(url, timeout, userName, password) { }
        protected override string ServiceType => "urn:dslforum-org:service:LANHostConfigManagement:1";
        protected override string ControlUrl => "/upnp/control/lanhostconfigmgm";
        public Task<Dictionary<string, string>> GetInfoAsync() => InvokeAsync("GetInfo");
        public Task<Dictionary<string, string>> GetIPRoutersListAsync() => InvokeAsync("GetIPRoutersList");
        public Task<Dictionary<string, string>> GetDNSServerAsync() => InvokeAsync("GetDNSServers");
        public Task<Dictionary<string, string>> GetIPInterfaceNumberOfEntriesAsync() => InvokeAsync("GetIPInterfaceNumberOfEntries");
    }

    /// <summary>WLAN configuration of the first (2.4 GHz) radio; 2 and 3 are the others.</summary>
    public class WLANConfigurationClient : FritzTR64Client
    {
        public WLANConfigurationClient(string url, int timeout, string userName, string password) : base(url, timeout, userName, password) { }
        protected virtual int Radio => 1;
        protected override string ServiceType => "urn:dslforum-org:service:WLANConfiguration:" + Radio;
        protected override string ControlUrl => "/upnp/control/wlanconfig" + Radio;
        public Task<Dictionary<string, string>> GetInfoAsync() => InvokeAsync("GetInfo");
        public Task<Dictionary<string, string>> GetStatisticsAsync() => InvokeAsync("GetStatistics");
        public Task<Dictionary<string, string>> GetChannelInfoAsync() => InvokeAsync("GetChannelInfo");
        public Task<Dictionary<string, string>> GetIPTVOptimizedAsync() => InvokeAsync("X_AVM-DE_GetIPTVOptimized");
        public Task<Dictionary<string, string>> GetWPSInfoAsync() => InvokeAsync("X_AVM-DE_GetWPSInfo");
        public Task<List<Dictionary<string, string>>> GetAssociatedDevicesAsync() => InvokeListAsync("GetTotalAssociations", "GetGenericAssociatedDeviceInfo", "NewAssociatedDeviceIndex");
    }

    public class WLANConfigurationClient2 : WLANConfigurationClient
    {
        public WLANConfigurationClient2(string url, int timeout, string userName, string password) : base(url, timeout, userName, password) { }
        protected override int Radio => 2;
    }

    public class WLANConfigurationClient3 : WLANConfigurationClient
    {
        public WLANConfigurationClient3(string url, int timeout, string userName, string password) : base(url, timeout, userName, password) { }
        protected override int Radio => 3;
    }
}

namespace welreTix.netcore.FritzBox.API.WANDevice
{
    public class WANCommonInterfaceConfigClient : FritzTR64Client
    {
        public WANCommonInterfaceConfigClient(string url, int timeout, string userName, string password) : base(url, timeout, userName, password) { }
        protected override string ServiceType => "urn:dslforum-org:service:WANCommonInterfaceConfig:1";
        protected override string ControlUrl => "/upnp/control/wancommonifconfig1";
    }

    public class WANDSLInterfaceConfigClient : FritzTR64Client
    {
        public WANDSLInterfaceConfigClient(string url, int timeout, string userName, string password) : base(url, timeout, userName, password) { }
        protected override string ServiceType => "urn:dslforum-org:service:WANDSLInterfaceConfig:1";
        protected override string ControlUrl => "/upnp/control/wandslifconfig1";
        public Task<Dictionary<string, string>> GetInfoAsync() => InvokeAsync("GetInfo");
        public Task<Dictionary<string, string>> GetStatisticsTotalAsync() => InvokeAsync("GetStatisticsTotal");
        public Task<Dictionary<string, string>> GetDSLDiagnoseInfoAsync() => InvokeAsync("X_AVM-DE_GetDSLDiagnoseInfo");
    }
}

namespace welreTix.netcore.FritzBox.API.WANDevice.WANConnectionDevice
{
    public class WANIPConnectionClient : FritzTR64Client
    {
        public WANIPConnectionClient(string url, int timeout, string userName, string password) : base(url, timeout, userName, password) { }
        protected override string ServiceType => "urn:dslforum-org:service:WANIPConnection:1";
        protected override string ControlUrl => "/upnp/control/wanipconnection1";
    }

    public class WANPPPConnectionClient : FritzTR64Client
    {
        public WANPPPConnectionClient(string url, int timeout, string userName, string password) : base(url, timeout, userName, password) { }
        protected override string ServiceType => "urn:dslforum-org:service:WANPPPConnection:1";
        protected override string ControlUrl => "/upnp/control/wanpppconn1";
    }

    public class WANEthernetLinkConfigClient : FritzTR64Client
    {
        public WANEthernetLinkConfigClient(string url, int timeout, string userName, string password) : base(url, timeout, userName, password) { }
        protected override string ServiceType => "urn:dslforum-org:service:WANEthernetLinkConfig:1";
        protected override string ControlUrl => "/upnp/control/wanethlinkconfig1";
        public Task<Dictionary<string, string>> GetEthernetLinkStatusAsync() => InvokeAsync("GetEthernetLinkStatus");
    }

    public class WANDSLLinkConfigClient : FritzTR64Client
    {
        public WANDSLLinkConfigClient(string url, int timeout, string userName, string password) : base(url, timeout, userName, password) { }
        protected override string ServiceType => "urn:dslforum-org:service:WANDSLLinkConfig:1";
        protected override string ControlUrl => "/upnp/control/wandsllinkconfig1";
        public Task<Dictionary<string, string>> GetInfoAsync() => InvokeAsync("GetInfo");
        public Task<Dictionary<string, string>> GetDSLLinkInfoAsync() => InvokeAsync("GetDSLLinkInfo");
        public Task<Dictionary<string, string>> GetDestinationAddressAsync() => InvokeAsync("GetDestinationAddress");
        public Task<Dictionary<string, string>> GetATMEncapsulationAsync() => InvokeAsync("GetATMEncapsulation");
        public Task<Dictionary<string, string>> GetAutoConfigAsync() => InvokeAsync("GetAutoConfig");
        public Task<Dictionary<string, string>> GetStatisticsAsync() => InvokeAsync("GetStatistics");
    }
}
