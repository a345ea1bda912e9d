using System.ServiceProcess;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Windows services the agent looks at or restarts (LMS and DSAService for AMT, the services
    /// the backend has it watch).
    /// </summary>
    public class ManageServicesController
    {
        public static bool CheckIfServiceExists(string serviceName)
        {
            try
            {
                return ServiceController.GetServices().Any(x => string.Equals(x.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool CheckIfServiceIsRunning(string serviceName)
        {
            try
            {
                using var service = new ServiceController(serviceName);
                return service.Status == ServiceControllerStatus.Running;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts the service and waits up to timeoutMilliseconds for it to run.
        /// </summary>
        public static bool StartService(string serviceName, int timeoutMilliseconds)
        {
            try
            {
                using var service = new ServiceController(serviceName);
                if (service.Status != ServiceControllerStatus.Running)
                {
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timeoutMilliseconds));
                }
                return true;
            }
            catch (Exception ex)
            {
                GlobalData.logger?.LogError($"StartService {serviceName}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Restarts every service the backend has this device watch; true when all of them run again.
        /// </summary>
        public static async Task<bool> RestartServicesToWatch()
        {
            var services = await GlobalData.Connection.GetServiceToWatch();
            if (services == null)
                return false;

            var allRunning = true;
            foreach (var serviceDto in services.Where(x => x.WatchStatus && !string.IsNullOrWhiteSpace(x.Name)))
            {
                try
                {
                    using var service = new ServiceController(serviceDto.Name);
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                }
                catch (Exception ex)
                {
                    GlobalData.logger?.LogError($"RestartServicesToWatch {serviceDto.Name}: {ex.Message}");
                    allRunning = false;
                }
            }

            return allRunning;
        }
    }
}
