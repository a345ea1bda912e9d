using Lww.Configuration;
using Lww.Core.Abstractions;
using Lww.Worker;
using welreTix.netcore;
using welreTix.netcore.Data.Dto.Gateway;
using welreTix.netcore.Interfaces;
using welreTix.netcore.Interfaces.Gateway;
using Microsoft.Extensions.Logging;

namespace welreTix.agent_WorkerService.BackgroudServices
{
    /// <summary>
    /// The gateway cycle of a gateway device: gateway files every GlobalData.GatewayFilesTaskDelay
    /// (and the LWW file server that serves them), ISO creator files every
    /// GlobalData.IsoCreatorTaskDelay, and the ZTD worker when it is configured. A requested cycle
    /// runs everything at once.
    /// </summary>
    public sealed class GatewayHelper : IGatewayHelper
    {
        private static readonly TimeSpan IdleWait = TimeSpan.FromSeconds(30);

        private readonly ILogger<GatewayHelper> _logger;
        private readonly IGatewayFilesController _gatewayFilesController;
        private readonly IisoCreatorController _isoCreatorController;
        private readonly IZtdHelper _ztdHelper;
        private readonly lww.ILwwWorker _lwwWorker;
        private readonly ILwwRequestFactory _requestFactory;
        private readonly SemaphoreSlim _cycleRequested = new(0, 1);
        private readonly object _lock = new();
        private CancellationTokenSource _cts;
        private Task _workerTask;
        private Task _lwwTask;
        private DateTimeOffset _nextGatewayFiles = DateTimeOffset.MinValue;
        private DateTimeOffset _nextIsoCreator = DateTimeOffset.MinValue;

        public GatewayHelper(ILogger<GatewayHelper> logger, IGatewayFilesController gatewayFilesController, IisoCreatorController isoCreatorController, IZtdHelper ztdHelper, lww.ILwwWorker lwwWorker, ILwwRequestFactory requestFactory)
        {
            _logger = logger;
            _gatewayFilesController = gatewayFilesController;
            _isoCreatorController = isoCreatorController;
            _ztdHelper = ztdHelper;
            _lwwWorker = lwwWorker;
            _requestFactory = requestFactory;
        }

        public void Start(CancellationToken cancellationToken)
        {
            lock (_lock)
            {
                if (_workerTask != null && !_workerTask.IsCompleted)
                    return;
                _cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                var token = _cts.Token;
                _workerTask = Task.Run(() => RunAsync(token));
            }
            _logger.LogInformation("GatewayHelper started.");
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            Task worker;
            lock (_lock)
            {
                _cts?.Cancel();
                worker = _workerTask;
            }
            if (worker != null)
            {
                try
                {
                    await worker.WaitAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
            }
            await _ztdHelper.StopAsync(cancellationToken).ConfigureAwait(false);
            if (_lwwWorker is LwwWorker lwwWorker)
            {
                await lwwWorker.StopAsync(cancellationToken).ConfigureAwait(false);
            }
            _logger.LogInformation("GatewayHelper stopped.");
        }

        public void RequestImmediateGatewayCycle()
        {
            _nextGatewayFiles = DateTimeOffset.MinValue;
            _nextIsoCreator = DateTimeOffset.MinValue;
            if (_cycleRequested.CurrentCount == 0)
            {
                try
                {
                    _cycleRequested.Release();
                }
                catch (SemaphoreFullException)
                {
                }
            }
        }

        /// <summary>
        /// Reloads the gateway configurations (terminal, time tracking, ZTD) from the backend in the
        /// background and runs a cycle with them.
        /// </summary>
        public void FetchTerminalConfig()
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    var configurations = await GlobalData.hardwareRestClient.GetGatewayConfigurationsAsync();
                    if (configurations != null)
                    {
                        // As at the start: a timetracking device keeps its TimeTracking entry.
                        if (GlobalData.IsTimetrackingDevice && !configurations.Any(x => x.ConfigurationType == GatewayConfigurationType.TimeTracking))
                        {
                            configurations.Add(new GatewayConfiguration() { ConfigurationType = GatewayConfigurationType.TimeTracking, DeviceID = GlobalData.DeviceId });
                        }
                        GlobalData.GatewayConfigurations = configurations;
                        RequestImmediateGatewayCycle();
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("GatewayHelper FetchTerminalConfig: " + ex.Message);
                }
            });
        }

        private async Task RunAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                if (GlobalData.IsGatewayDevice)
                {
                    try
                    {
                        await RunCycle(stoppingToken);
                    }
                    catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
                    {
                        _logger.LogError("GatewayHelper cycle: " + ex);
                    }
                }

                var wait = GlobalData.IsGatewayDevice ? Min(_nextGatewayFiles, _nextIsoCreator) - DateTimeOffset.UtcNow : IdleWait;
                if (wait > IdleWait)
                    wait = IdleWait;
                if (wait < TimeSpan.Zero)
                    wait = TimeSpan.Zero;
                try
                {
                    await _cycleRequested.WaitAsync(wait, stoppingToken);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }

        private async Task RunCycle(CancellationToken stoppingToken)
        {
            var now = DateTimeOffset.UtcNow;
            if (now >= _nextGatewayFiles)
            {
                _nextGatewayFiles = now.AddMilliseconds(GlobalData.GatewayFilesTaskDelay);
                await _gatewayFilesController.StartHandleProvideGatewayFiles();
                StartLww(stoppingToken);
            }
            if (now >= _nextIsoCreator)
            {
                _nextIsoCreator = now.AddMilliseconds(GlobalData.IsoCreatorTaskDelay);
                await _isoCreatorController.UpdateISOCreatorFilesAsync();
            }
            // The ZTD worker starts only when both ZTD configurations are there and keeps its own
            // rhythm (GlobalData.ZtdTaskDelay).
            _ztdHelper.Start();
        }

        /// <summary>
        /// Starts the LWW file server for the gateway's default configuration when it is not running.
        /// </summary>
        private void StartLww(CancellationToken stoppingToken)
        {
            if (_lwwWorker is not LwwWorker lwwWorker || lwwWorker.IsRunning || (_lwwTask != null && !_lwwTask.IsCompleted))
                return;
            var configuration = GlobalData.GatewayConfigurations?.FirstOrDefault(x => x.ConfigurationType == GatewayConfigurationType.Default);
            if (configuration == null)
                return;

            var request = _requestFactory.Create(configuration);
            _lwwTask = lwwWorker.RunAsync(new LwwConfiguration()
            {
                Port = request.Port,
                Username = request.Username,
                Password = request.Password,
                BinaryFileName = request.BinaryFileName,
                BindIp = request.BindIp,
                Folder = request.Folder
            }, stoppingToken);
        }

        private static DateTimeOffset Min(DateTimeOffset a, DateTimeOffset b) => a < b ? a : b;
    }
}
