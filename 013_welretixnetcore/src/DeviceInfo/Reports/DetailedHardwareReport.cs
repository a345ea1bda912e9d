using Newtonsoft.Json;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;
using ComputerSystem = welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.ComputerSystem;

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
            var system = GlobalData.CurrentOS == OSType.Linux ? ComputerSystem.GetComputerLinuxSystem() : ComputerSystem.GetComputerSystem();
            return system == null ? null : JsonConvert.SerializeObject(system);
        }
    }
}
