using System.Diagnostics;
using welreTix.netcore.Data;
using welreTix.netcore.Interfaces;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows
{
    /// <summary>
    /// Traffic of a network adapter from the Windows performance counters ("Network Interface"): bytes per second
    /// received and sent, the bandwidth (bits per second) and the share of it in use (percent).
    /// </summary>
    public class NetworkInformationWindows : INetWorkInformation
    {
        public Rate GetNetworkRateValue(string adapterDescription)
        {
            try
            {
                // The counters name an adapter by its description with ( ) # / \ replaced.
                string instance = adapterDescription.Replace('(', '[').Replace(')', ']').Replace('#', '_').Replace('/', '_').Replace('\\', '_');
                using var received = new PerformanceCounter("Network Interface", "Bytes Received/sec", instance, true);
                using var sent = new PerformanceCounter("Network Interface", "Bytes Sent/sec", instance, true);
                using var bandwidth = new PerformanceCounter("Network Interface", "Current Bandwidth", instance, true);
                // Rate counters give 0 on their first read.
                received.NextValue();
                sent.NextValue();
                Thread.Sleep(1000);
                var rate = new Rate()
                {
                    DownloadRate = received.NextValue(),
                    UploadRate = sent.NextValue(),
                    Bandwidth = bandwidth.NextValue()
                };
                if (rate.Bandwidth > 0)
                {
                    rate.UsageRate = rate.DownloadRate * 8 / rate.Bandwidth * 100;
                    rate.UsageUpRate = rate.UploadRate * 8 / rate.Bandwidth * 100;
                }
                return rate;
            }
            catch (Exception ex)
            {
                GlobalData.logger?.Error("GetNetworkRateValue " + adapterDescription + ": " + ex.Message);
                return null;
            }
        }
    }
}
