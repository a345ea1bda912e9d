using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.ServiceProcess;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Looks up, checks and starts Windows services through the service control manager. Any
    /// failure (no such service, no access, no service control manager) gives false.
    /// </summary>
    public static partial class ManageServicesController
    {
        public static bool CheckIfServiceExists(string serviceName)
        {
            try
            {
                return ServiceController.GetServices()
                    .Any(x => string.Equals(x.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("CheckIfServiceExists " + serviceName + ": " + ex.Message);
                return false;
            }
        }

        public static bool CheckIfServiceIsRunning(string serviceName)
        {
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    return service.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("CheckIfServiceIsRunning " + serviceName + ": " + ex.Message);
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
                using (ServiceController service = new ServiceController(serviceName))
                {
                    if (service.Status != ServiceControllerStatus.Running &&
                        service.Status != ServiceControllerStatus.StartPending)
                    {
                        service.Start();
                    }
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(timeoutMilliseconds));
                    return true;
                }
            }
            catch (Exception ex)
            {
                GlobalData.logger.LogError("StartService " + serviceName + ": " + ex.Message);
                return false;
            }
        }
    }
}
