using welreTix.netcore.Interfaces;
using welreTix.netcore;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace welreTix.agent_WorkerService.BackgroudServices
{
    /// <summary>
    /// Sends the reports on the report tick: runs the device core's report timer every
    /// GlobalData.ReportTaskDelay while GlobalData.ReportTaskRunning (set once the device is validated).
    /// </summary>
    public class ReportTickService : BackgroundService
    {
        private readonly ILogger<ReportTickService> _logger;
        private readonly IDeviceInfo_Core _deviceInfoCore;

        public ReportTickService(ILogger<ReportTickService> logger, IDeviceInfo_Core deviceInfoCore)
        {
            _logger = logger;
            _deviceInfoCore = deviceInfoCore;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("welreTix.Agent ReportTick started.");
            while (!stoppingToken.IsCancellationRequested)
            {
                if (GlobalData.ReportTaskRunning)
                {
                    try
                    {
                        await _deviceInfoCore.ReportTimer();
                    }
                    catch (System.Exception ex)
                    {
                        _logger.LogError("welreTix.Agent ReportTick EX: " + ex);
                    }
                }
                await Task.Delay(GlobalData.ReportTaskDelay, stoppingToken);
            }
        }
    }
}
