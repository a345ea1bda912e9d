using welreTix.netcore;
using welreTix.netcore.Interfaces;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace welreTix.agent_WorkerService.BackgroudServices
{
    /// <summary>
    /// Cleans up when the agent stops: the reports, tickets and warn limits not yet sent are saved
    /// (oldservice.txt) so the next start finds them.
    /// </summary>
    public class CleanupHostedService : IHostedService
    {
        private readonly ILogger<CleanupHostedService> _logger;
        private readonly IDeviceInfo_Core _deviceInfoCore;

        public CleanupHostedService(ILogger<CleanupHostedService> logger, IDeviceInfo_Core deviceInfoCore)
        {
            _logger = logger;
            _deviceInfoCore = deviceInfoCore;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            try
            {
                _deviceInfoCore.SaveData();
                _logger.LogInformation("welreTix.Agent Cleanup: data saved.");
            }
            catch (System.Exception ex)
            {
                _logger.LogError("welreTix.Agent Cleanup EX: " + ex);
            }
            return Task.CompletedTask;
        }
    }
}
