using welreTix.netcore.Events;
using welreTix.netcore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace welreTix.agent_WorkerService.BackgroudServices
{
    /// <summary>
    /// Polls the backend for device events and runs their task handlers every
    /// GlobalData.EventTaskDelay while GlobalData.EventTaskRunning.
    /// </summary>
    public class CheckForDeviceEventsService : BackgroundService
    {
        private readonly ILogger<CheckForDeviceEventsService> _logger;
        private readonly IDeviceTaskEvents_Core _deviceTaskEvents;

        public CheckForDeviceEventsService(ILogger<CheckForDeviceEventsService> logger, IDeviceTaskEvents_Core deviceTaskEvents)
        {
            _logger = logger;
            _deviceTaskEvents = deviceTaskEvents;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("welreTix.Agent CheckForDeviceEvents started.");
            while (!stoppingToken.IsCancellationRequested)
            {
                if (GlobalData.EventTaskRunning)
                {
                    try
                    {
                        await _deviceTaskEvents.CheckForDeviceEvents();
                    }
                    catch (System.Exception ex)
                    {
                        _logger.LogError("welreTix.Agent CheckForDeviceEvents EX: " + ex);
                    }
                }
                await Task.Delay(GlobalData.EventTaskDelay, stoppingToken);
            }
        }
    }
}
