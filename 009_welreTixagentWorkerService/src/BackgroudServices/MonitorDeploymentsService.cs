using welreTix.netcore.Controller;
using welreTix.netcore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace welreTix.agent_WorkerService.BackgroudServices
{
    /// <summary>
    /// Checks the monitored deployments against the device and puts back what drifted, every
    /// GlobalData.DeploymentMonitoringTaskDelay while GlobalData.DeploymentMonitoringTaskRunning.
    /// </summary>
    public class MonitorDeploymentsService : BackgroundService
    {
        private readonly ILogger<MonitorDeploymentsService> _logger;
        private readonly DeploymentMonitoringController _controller;

        public MonitorDeploymentsService(ILogger<MonitorDeploymentsService> logger)
        {
            _logger = logger;
            _controller = new DeploymentMonitoringController(logger);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("welreTix.Agent MonitorDeployments started.");
            while (!stoppingToken.IsCancellationRequested)
            {
                if (GlobalData.DeploymentMonitoringTaskRunning)
                {
                    try
                    {
                        await _controller.HandleMonitoredDeployments();
                    }
                    catch (System.Exception ex)
                    {
                        _logger.LogError("welreTix.Agent MonitorDeployments EX: " + ex);
                    }
                }
                await Task.Delay(GlobalData.DeploymentMonitoringTaskDelay, stoppingToken);
            }
        }
    }
}
