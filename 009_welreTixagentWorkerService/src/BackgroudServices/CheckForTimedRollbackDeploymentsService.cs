using welreTix.netcore.Controller;
using welreTix.netcore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace welreTix.agent_WorkerService.BackgroudServices
{
    /// <summary>
    /// Runs the rollback of a timed deployment once it is due, on the deployment loop's rhythm
    /// (GlobalData.DeploymentTaskDelay while GlobalData.DeploymentTaskRunning).
    /// </summary>
    public class CheckForTimedRollbackDeploymentsService : BackgroundService
    {
        private readonly ILogger<CheckForTimedRollbackDeploymentsService> _logger;
        private readonly TimedRollbackDeploymentController _controller;

        public CheckForTimedRollbackDeploymentsService(ILogger<CheckForTimedRollbackDeploymentsService> logger)
        {
            _logger = logger;
            _controller = new TimedRollbackDeploymentController(logger);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("welreTix.Agent CheckForTimedRollbackDeployments started.");
            while (!stoppingToken.IsCancellationRequested)
            {
                if (GlobalData.DeploymentTaskRunning)
                {
                    try
                    {
                        await _controller.CheckForTimedRollbackDeployments();
                    }
                    catch (System.Exception ex)
                    {
                        _logger.LogError("welreTix.Agent CheckForTimedRollbackDeployments EX: " + ex);
                    }
                }
                await Task.Delay(GlobalData.DeploymentTaskDelay, stoppingToken);
            }
        }
    }
}
