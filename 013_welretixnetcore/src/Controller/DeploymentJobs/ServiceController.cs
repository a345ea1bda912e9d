using welreTix.netcore.Data;

namespace welreTix.netcore.Controller.ManagementConsoleController
{
    /// <summary>
    /// Starts or stops the services the console's settings name.
    /// </summary>
    public static class ServiceController
    {
        public static ServiceStartResult StartServicesFromSettings(List<ServiceDto> services)
        {
            return Apply(services, true);
        }

        public static ServiceStartResult StopServiceueFromSettings(List<ServiceDto> services)
        {
            return Apply(services, false);
        }

        private static ServiceStartResult Apply(List<ServiceDto> services, bool start)
        {
            var result = new ServiceStartResult();
            foreach (var service in services.Where(x => !string.IsNullOrWhiteSpace(x?.Name)))
            {
                try
                {
                    using var controller = new System.ServiceProcess.ServiceController(service.Name);
                    if (start && controller.Status != System.ServiceProcess.ServiceControllerStatus.Running)
                    {
                        controller.Start();
                        controller.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                    }
                    else if (!start && controller.Status != System.ServiceProcess.ServiceControllerStatus.Stopped)
                    {
                        controller.Stop();
                        controller.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                    result.SuccessfulServices.Add(service.Name);
                }
                catch (Exception)
                {
                    result.FailedServices.Add(service.Name);
                }
            }

            return result;
        }
    }

    public class ServiceStartResult
    {
        public List<string> SuccessfulServices { get; } = new List<string>();
        public List<string> FailedServices { get; } = new List<string>();
    }
}
