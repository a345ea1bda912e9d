using welreTix.netcore;
using welreTix.netcore.Interfaces;
using welreTix.timetracking.Lib.Controller;
using Microsoft.Extensions.Logging;

namespace welreTix.agent_WorkerService.BackgroudServices
{
    /// <summary>
    /// The time-tracking worker of a gateway: starts with the host and waits until the device is a
    /// time-tracking gateway, then sets up the RFID readers (InitTimeRecording) and reads them once a
    /// second, uploads the bookings in the background when no upload is running, and reconnects
    /// lost readers. Stop ends the loop.
    /// </summary>
    public class TimeTrackingHelper : ITimeTrackingHelper
    {
        private static readonly TimeSpan RoundDelay = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan WaitDelay = TimeSpan.FromSeconds(30);

        private readonly ILogger<TimeTrackingHelper> _logger;
        private readonly CancellationTokenSource _cts = new();
        private readonly Task _workerTask;

        public TimeTrackingHelper(ILogger<TimeTrackingHelper> logger)
        {
            _logger = logger;
            _workerTask = Task.Run(() => RunAsync(_cts.Token));
        }

        public void Stop()
        {
            _cts.Cancel();
            _logger.LogInformation("TimeTrackingHelper stopped.");
        }

        private async Task RunAsync(CancellationToken stoppingToken)
        {
            try
            {
                TimeRecordingController controller = null;
                while (!stoppingToken.IsCancellationRequested)
                {
                    if (!GlobalData.IsGatewayDevice || !GlobalData.IsTimetrackingDevice)
                    {
                        await Task.Delay(WaitDelay, stoppingToken);
                        continue;
                    }

                    if (controller == null)
                    {
                        var recording = new TimeRecordingController(_logger);
                        if (!await recording.InitTimeRecording())
                        {
                            _logger.LogInformation("TimeTrackingHelper: no readers, next try later.");
                            await Task.Delay(WaitDelay, stoppingToken);
                            continue;
                        }
                        controller = recording;
                        _logger.LogInformation("TimeTrackingHelper: time recording started.");
                    }

                    try
                    {
                        controller.HandleTimeTracking();
                        if (!controller.CachingInProgress)
                        {
                            _ = Task.Run(controller.HandleCaching);
                        }
                        controller.ReconnectReader();
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("TimeTrackingHelper: " + ex);
                    }

                    await Task.Delay(RoundDelay, stoppingToken);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
