using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using welreTix.netcore.Data;
using welreTix.netcore.Enum;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Reads the network adapters of this machine (all but loopback) and keeps them in the device
    /// cache (LocalAdaptersCache).
    /// </summary>
    public class AdapterInfoController
    {
        private readonly ILogger _logger;

        public AdapterInfoController(ILogger logger)
        {
            _logger = logger;
        }

        public Task CheckAdapters()
        {
            List<AdapterDto> adapters = GetDeviceAdapters();
            GlobalData.CurrentLocalCache.UpdateActualCache(cache =>
            {
                cache.LocalAdaptersCache = adapters;
            });
            _logger.LogInformation("CheckAdapters: " + adapters.Count + " adapters");
            return Task.CompletedTask;
        }

        public static List<AdapterDto> GetDeviceAdapters()
        {
            List<AdapterDto> adapters = new List<AdapterDto>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces()
                         .Where(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback))
            {
                IPInterfaceProperties properties = nic.GetIPProperties();
                UnicastIPAddressInformation ipv4 = properties.UnicastAddresses
                    .FirstOrDefault(x => x.Address.AddressFamily == AddressFamily.InterNetwork);
                adapters.Add(new AdapterDto
                {
                    AdapterId = nic.Id,
                    Name = nic.Name,
                    Description = nic.Description,
                    DeviceId = GlobalData.DeviceId,
                    MacAdress = nic.GetPhysicalAddress().ToString(),
                    IpAddress = ipv4?.Address.ToString(),
                    Masc = ipv4?.IPv4Mask?.ToString(),
                    TypeOfAdapter = GetAdapterType(nic),
                    ConnectionStatus = nic.OperationalStatus == OperationalStatus.Up ? ConnectivityStatus.UP : ConnectivityStatus.Down,
                    AdapterSpeed = nic.OperationalStatus == OperationalStatus.Up ? nic.Speed : 0,
                    AdapterNetworkCategory = ipv4 == null ? NetworkCategory.Unknown : IsPrivate(ipv4.Address) ? NetworkCategory.LAN : NetworkCategory.WAN,
                    IsDhcp = IsDhcp(properties)
                });
            }
            return adapters;
        }

        private static AdapterType GetAdapterType(NetworkInterface nic)
        {
            if (nic.Description.Contains("virtual", StringComparison.OrdinalIgnoreCase) || nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
            {
                return AdapterType.Virtual;
            }
            switch (nic.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.GigabitEthernet:
                case NetworkInterfaceType.FastEthernetT:
                case NetworkInterfaceType.FastEthernetFx:
                    return AdapterType.Ethernet;
                case NetworkInterfaceType.Wireless80211:
                    return AdapterType.Wireless;
                default:
                    return AdapterType.Other;
            }
        }

        /// <summary>
        /// 10/8, 172.16/12, 192.168/16 and link-local 169.254/16.
        /// </summary>
        private static bool IsPrivate(IPAddress address)
        {
            byte[] b = address.GetAddressBytes();
            return b[0] == 10 || (b[0] == 172 && b[1] >= 16 && b[1] <= 31) || (b[0] == 192 && b[1] == 168) || (b[0] == 169 && b[1] == 254);
        }

        /// <summary>
        /// Not every platform reports DHCP (Linux does not); there it counts as false.
        /// </summary>
        private static bool IsDhcp(IPInterfaceProperties properties)
        {
            try
            {
                return properties.GetIPv4Properties()?.IsDhcpEnabled ?? false;
            }
            catch (PlatformNotSupportedException)
            {
                return false;
            }
            catch (NetworkInformationException)
            {
                return false;
            }
        }
    }
}
