using welreTix.netcore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace welreTix.agent_WorkerService.BackgroudServices
{
    /// <summary>
    /// The short interval loop: sends again the power states that could not be sent, every
    /// GlobalData.IntervalTaskDelay while GlobalData.IntervalTaskRunning.
    /// </summary>
    public class IntervalLoopService : BackgroundService
    {
        private readonly ILogger<IntervalLoopService> _logger;

        public IntervalLoopService(ILogger<IntervalLoopService> logger)
        {
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("welreTix.Agent IntervalLoop started.");
            while (!stoppingToken.IsCancellationRequested)
            {
                if (GlobalData.IntervalTaskRunning && GlobalData.NotSendedPowerstates.Count > 0)
                {
                    try
                    {
                        // A null power state only sends the queued ones again.
                        await GlobalData.Connection.SavePowerState(null);
                    }
                    catch (System.Exception ex)
                    {
                        _logger.LogError("welreTix.Agent IntervalLoop EX: " + ex);
                    }
                }
                await Task.Delay(GlobalData.IntervalTaskDelay, stoppingToken);
            }
        }
    }
}
