using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace welreTix.agent_WorkerService.BackgroudServices
{
    /// <summary>
    /// Gives the memory of the long-running agent back: a full, compacting garbage collection every
    /// ten minutes.
    /// </summary>
    public class GCIntervalLoopService : BackgroundService
    {
        private static readonly TimeSpan GcInterval = TimeSpan.FromMinutes(10);
        private readonly ILogger<GCIntervalLoopService> _logger;

        public GCIntervalLoopService(ILogger<GCIntervalLoopService> logger)
        {
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("welreTix.Agent GCIntervalLoop started.");
            while (!stoppingToken.IsCancellationRequested)
            {
                await Task.Delay(GcInterval, stoppingToken);
                System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true, true);
                GC.WaitForPendingFinalizers();
                _logger.LogDebug("welreTix.Agent GCIntervalLoop: " + GC.GetTotalMemory(false) + " bytes in use.");
            }
        }
    }
}
