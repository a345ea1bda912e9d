using welreTix.netcore;
using welreTix.netcore.Interfaces;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace welreTix.agent_WorkerService.BackgroudServices
{
    /// <summary>
    /// The main tick: takes the state saved at the last stop (or the defaults) and arms the tick task
    /// (TriggerTimer(true)), then runs the device core's tick every
    /// GlobalData.TickTaskDelay while GlobalData.TickTaskRunning; until the device is known the tick
    /// validates it (login, registration) and starts the report, event and deployment tasks.
    /// </summary>
    public class MainTickService : BackgroundService
    {
        private readonly ILogger<MainTickService> _logger;
        private readonly IDeviceInfo_Core _deviceInfoCore;

        public MainTickService(ILogger<MainTickService> logger, IDeviceInfo_Core deviceInfoCore)
        {
            _logger = logger;
            _deviceInfoCore = deviceInfoCore;
        }

        /// <summary>
        /// The first start runs before the services registered after this one start, so their first
        /// pass reads the saved state (the heartbeat rhythm among it).
        /// </summary>
        public override async Task StartAsync(CancellationToken cancellationToken)
        {
            await _deviceInfoCore.TriggerTimer(true);
            await base.StartAsync(cancellationToken);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("welreTix.Agent MainTick started.");
            while (!stoppingToken.IsCancellationRequested)
            {
                await Task.Delay(GlobalData.TickTaskDelay, stoppingToken);
                if (GlobalData.TickTaskRunning)
                {
                    try
                    {
                        // A tick can wait long (ten minutes after a failed validation); a stop does
                        // not wait for it.
                        await _deviceInfoCore.TriggerTimer(false).WaitAsync(stoppingToken);
                    }
                    catch (System.Exception ex) when (!stoppingToken.IsCancellationRequested)
                    {
                        _logger.LogError("welreTix.Agent MainTick EX: " + ex);
                    }
                }
            }
        }
    }
}
