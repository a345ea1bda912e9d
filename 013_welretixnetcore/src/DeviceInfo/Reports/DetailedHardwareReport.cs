using Newtonsoft.Json;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;

namespace welreTix.netcore.DeviceInfo.Reports
{
    /// <summary>
    /// The hardware report: the computer system as the hardware library reads it (WMI on Windows, lshw and sysfs on
    /// Linux), as JSON.
    /// </summary>
    public class DetailedHardwareReport : IReport
    {
        public string GetReportJson()
        {
            var system = GlobalData.CurrentOS == OSType.Linux
                ? welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.ComputerSystemHelper.GetComputerLinuxSystem()
                : welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.ComputerSystemHelper.GetComputerSystem();
            return JsonConvert.SerializeObject(system);
        }
    }
}
