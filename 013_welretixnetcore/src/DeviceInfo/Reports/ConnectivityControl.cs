using System.Net.NetworkInformation;
using welreTix.netcore.Data;
using welreTix.netcore.Interfaces;

namespace welreTix.netcore.DeviceInfo.Reports
{
    /// <summary>
    /// Watches on each report tick whether the device has a network connection (an interface that is up, not
    /// loopback, with a gateway) and logs when that changes.
    /// </summary>
    public class ConnectivityControl : IReportRespository
    {
        public List<ReportDto> Reports { get; set; } = new List<ReportDto>();

        public bool? IsConnected { get; private set; }

        public Task SendReports(int deliviter)
        {
            bool connected = NetworkInterface.GetAllNetworkInterfaces().Any(x => x.OperationalStatus == OperationalStatus.Up
                && x.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && x.GetIPProperties().GatewayAddresses.Count > 0);
            if (IsConnected != connected)
            {
                GlobalData.logger?.Info("Connectivity: " + (connected ? "connected" : "no network connection"));
                IsConnected = connected;
            }
            return Task.CompletedTask;
        }
    }
}
