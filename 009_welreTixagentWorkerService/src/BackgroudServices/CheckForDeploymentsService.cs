using welreTix.netcore;
using welreTix.netcore.Controller;
using welreTix.netcore.Controller.RustDeskController;
using welreTix.netcore.Interfaces;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace welreTix.agent_WorkerService.BackgroudServices
{
    /// <summary>
    /// Polls the backend for deployments and runs them (DeploymentController.CheckForDeployments)
    /// every GlobalData.DeploymentTaskDelay while GlobalData.DeploymentTaskRunning.
    /// </summary>
    public class CheckForDeploymentsService : BackgroundService
    {
        private readonly ILogger<CheckForDeploymentsService> _logger;
        private readonly DeploymentController _deploymentController;

        public CheckForDeploymentsService(ILogger<CheckForDeploymentsService> logger, ILoggerFactory loggerFactory, IDeviceInfo deviceInfo, IActionButtonHelper actionButtonHelper, IRustDeskController rustDeskController, ITimeTrackingHelper timeTrackingHelper, ISystemOperationHelper systemOperationHelper, IGatewayHelper gatewayHelper)
        {
            _logger = logger;
            // Loads the one Chocolatey and firewall controller the deployment jobs share.
            _ = new DeploymentController(new LoggerService(loggerFactory));
            _deploymentController = new DeploymentController(logger, deviceInfo, actionButtonHelper, rustDeskController, timeTrackingHelper, systemOperationHelper, gatewayHelper);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("welreTix.Agent CheckForDeployments started.");
            while (!stoppingToken.IsCancellationRequested)
            {
                if (GlobalData.DeploymentTaskRunning)
                {
                    try
                    {
                        await _deploymentController.CheckForDeployments(stoppingToken);
                    }
                    catch (System.Exception ex) when (!stoppingToken.IsCancellationRequested)
                    {
                        _logger.LogError("welreTix.Agent CheckForDeployments EX: " + ex);
                    }
                }
                await Task.Delay(GlobalData.DeploymentTaskDelay, stoppingToken);
            }
        }
    }
}
