using welreTix.netcore;
using welreTix.netcore.Interfaces;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace welreTix.agent_WorkerService.BackgroudServices
{
    /// <summary>
    /// Sends the heartbeat of a known device in the rhythm of GlobalData.MonitoringSettings.HeartBeat
    /// (seconds, read on every pass: the device falls back to 60 s after a failed beat). The first
    /// beat after validation is sent by the main tick.
    /// </summary>
    public class HeartBeatService : BackgroundService
    {
        private readonly ILogger<HeartBeatService> _logger;
        private readonly IDeviceInfo_Core _deviceInfoCore;

        public HeartBeatService(ILogger<HeartBeatService> logger, IDeviceInfo_Core deviceInfoCore)
        {
            _logger = logger;
            _deviceInfoCore = deviceInfoCore;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("welreTix.Agent HeartBeat started.");
            while (!stoppingToken.IsCancellationRequested)
            {
                await Task.Delay(TimeSpan.FromSeconds(GlobalData.MonitoringSettings.HeartBeat ?? 300), stoppingToken);
                if (GlobalData.DeviceId != Guid.Empty && GlobalData.ReportTaskRunning)
                {
                    try
                    {
                        await _deviceInfoCore.SendHeartBeat();
                    }
                    catch (System.Exception ex)
                    {
                        _logger.LogError("welreTix.Agent HeartBeat EX: " + ex);
                    }
                }
            }
        }
    }
}
