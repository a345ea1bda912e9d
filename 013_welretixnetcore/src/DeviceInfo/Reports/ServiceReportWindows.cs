/*
 * Produces the service report as a JSON list of ServiceJson entries, read from systemctl output on
 * Linux and from ServiceController otherwise.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;
using welreTix.netcore.DeviceInfo.Reports.JsonClasses;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;
using Newtonsoft.Json;
using System.ServiceProcess;

namespace welreTix.netcore.DeviceInfo.Reports
{
    public class ServiceReportWindows : IReport
    {
        /// <summary>
        /// Ermittelt die Dienste für den Service-Report
        /// </summary>
        /// <returns>eine Liste der Dienste dieses Geräts</returns>
        public List<ServiceJson> SendServiceInformation()
        {
            // On Linux the raw "systemctl list-units --type=service" text is parsed by
            // ServiceJson.TransformServices instead of querying ServiceController.
            if (GlobalData.CurrentOS == OSType.Linux)
            {
                return ServiceJson.TransformServices(LinuxUtils.GetProcessOutput("systemctl", "list-units --type=service"));
            }

            // StartMode holds the numeric value of ServiceStartMode, not its name.
            var services = ServiceController.GetServices().Select(item => new ServiceJson
            {
                MachineName = item.MachineName,
                ServiceName = item.ServiceName,
                ServiceType = item.ServiceType.ToString(),
                Status = item.Status.ToString(),
                DisplayName = item.DisplayName,
                StartMode = (int)item.StartType
            }).ToList();

            return services;
        }

        public string GetReportJson()
        {
            var services = this.SendServiceInformation();
            if (services != null)
            {
                return JsonConvert.SerializeObject(services);
            }
            // A null list yields null, which SendReports drops.
            return null;
        }

        public Task<string> GetReportJsonAsync()
        {
            // The collection runs synchronously before an already completed task is returned.
            return Task.FromResult(this.GetReportJson());
        }
    }
}
