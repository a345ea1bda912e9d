/*
 * Supervises a native ZTD controller through IZtdService on a gateway device. Start runs RunAsync
 * on a background task, which starts or adopts the controller and restarts it whenever its monitor
 * ends. Stop only cancels that loop, while StopAsync cancels it, waits for it, and then stops and
 * verifies the native process. A lock guards the lifecycle fields these paths share, a semaphore
 * lets only one stop run at a time, and a version counter lets a delayed restart notice a newer
 * stop. Both configuration entries must be present before anything starts.
 */
using welreTix.netcore;
using welreTix.netcore.Controller.ProcessService;
using welreTix.netcore.Data.Dto.Gateway;
using welreTix.netcore.Interfaces;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using ZTD.Models;
using ZTD.Services;

namespace welreTix.agent_WorkerService.BackgroudServices
{
    class ZtdHelper : IZtdHelper
    {
        readonly IZtdService _ztdService;

        private readonly ILogger<ZtdHelper> _logger;
        private CancellationTokenSource? _cts;
        private Task? _workerTask;

        /// <summary>
        /// Incremented by every Stop and StopAsync; RestartAsync compares it before and after its
        /// delay, so if it reads 3 and another stop makes it 4, the restart is dropped.
        /// </summary>
        private long _restartVersion;
        /// <summary>
        /// True only while StopWorkerAsync is between taking its snapshot and resetting state; it
        /// blocks Start and keeps IsRunning true.
        /// </summary>
        private bool _stopInProgress;
        private bool _stopRequested;
        /// <summary>
        /// Held as an int so Interlocked and Volatile can be used: 1 means a native stop has not
        /// been verified since the last spawn attempt or adoption, and 0 means the last
        /// verification succeeded.
        /// </summary>
        private int _nativeStopUnconfirmed;

        /// <summary>
        /// Guards _cts, _workerTask, _stopInProgress and _stopRequested together, so Start sees one
        /// consistent snapshot of them.
        /// </summary>
        private readonly object _lifecycleLock = new();
        /// <summary>
        /// Lets only one StopWorkerAsync run at a time; a second caller waits until the first has
        /// released it.
        /// </summary>
        private readonly SemaphoreSlim _stopSemaphore = new(1, 1);
        /// <summary>
        /// Bounds the final cleanup in RunAsync, which runs after stoppingToken is usually already
        /// cancelled and so needs a token of its own.
        /// </summary>
        private static readonly TimeSpan NativeCleanupTimeout = TimeSpan.FromSeconds(45);

        public ZtdHelper(ILogger<ZtdHelper> logger, IZtdService IZtdService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _ztdService = IZtdService ?? throw new ArgumentNullException(nameof(IZtdService));
        }

        /// <summary>
        /// Stays true after the worker has ended if the last native stop was not verified, so
        /// callers do not treat an orphaned process as stopped.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                lock (_lifecycleLock)
                {
                    return _stopInProgress ||
                           (_workerTask is not null && !_workerTask.IsCompleted) ||
                           Volatile.Read(ref _nativeStopUnconfirmed) != 0;
                }
            }
        }

        /// <summary>
        /// Returns without effect when either configuration entry is missing, when a stop is
        /// requested or underway, when a worker is still running, or when a native stop is still
        /// unverified.
        /// </summary>
        public void Start()
        {
            if (!IsConfigured(GatewayConfigurationType.IZtdControllerScriptLocation) ||
                !IsConfigured(GatewayConfigurationType.IZtdControllerDisableKeypad))
            {
                _logger.LogDebug("IZtdService: Start ignored; ZTD/PXE feature is not configured.");
                return;
            }

            CancellationTokenSource cts;
            lock (_lifecycleLock)
            {
                // A stop request is over once no stop is underway and its worker has ended.
                if (_stopRequested && !_stopInProgress && (_workerTask is null || _workerTask.IsCompleted))
                {
                    _stopRequested = false;
                }

                if (_stopRequested ||
                    _stopInProgress ||
                    (_workerTask is not null && !_workerTask.IsCompleted) ||
                    Volatile.Read(ref _nativeStopUnconfirmed) != 0)
                {
                    return;
                }

                // A faulted previous worker, for example one whose final cleanup threw, is logged
                // here before it is replaced.
                if (_workerTask?.IsFaulted == true)
                {
                    _logger.LogError(_workerTask.Exception, "IZtdService: Vorheriger Worker endete fehlerhaft.");
                }

                // The new source is captured in a local so the lambda passes this run's token even
                // if _cts is later swapped or cleared.
                _cts?.Dispose();
                cts = new CancellationTokenSource();
                _cts = cts;
                _workerTask = Task.Run(() => RunAsync(cts.Token));
            }

            _logger.LogInformation("IZtdService gestartet.");
        }

        /// <summary>
        /// Only cancels the worker and does not wait; the native stop then comes from the worker's
        /// own finally block, and the version bump cancels any pending restart.
        /// </summary>
        public void Stop()
        {
            Interlocked.Increment(ref _restartVersion);
            RequestStop();
        }

        /// <summary>
        /// Unlike Stop, this completes only after the worker has ended and the native process has
        /// been verified stopped, and it throws if that verification fails.
        /// </summary>
        public async Task StopAsync(CancellationToken cancellationToken = default)
        {
            Interlocked.Increment(ref _restartVersion);
            await StopWorkerAsync(cancellationToken).ConfigureAwait(false);
        }

        public void Restart()
        {
            // The returned task is discarded, so failures surface only through the log written by
            // RestartSafelyAsync.
            _ = RestartSafelyAsync();
        }

        public async Task RestartAsync(CancellationToken cancellationToken = default)
        {
            _logger.LogInformation("IZtdService wird neu gestartet.");

            await StopAsync(cancellationToken).ConfigureAwait(false);

            // Read after StopAsync has made its own increment, so only a stop that arrives during
            // the 15-second wait changes it.
            long version = Volatile.Read(ref _restartVersion);
            await Task.Delay(TimeSpan.FromSeconds(15), cancellationToken).ConfigureAwait(false);

            if (version != Volatile.Read(ref _restartVersion) ||
                !IsConfigured(GatewayConfigurationType.IZtdControllerScriptLocation) ||
                !IsConfigured(GatewayConfigurationType.IZtdControllerDisableKeypad))
            {
                _logger.LogInformation("IZtdService: Restart verworfen.");
                return;
            }

            // Start can still return without effect here, for example if a native stop is still
            // unverified.
            Start();
        }

        private async Task RestartSafelyAsync()
        {
            try
            {
                await RestartAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "IZtdService: Restart fehlgeschlagen.");
            }
        }

        /// <summary>
        /// False unless the process is a gateway device and the configuration list, which may be
        /// null, holds an entry of the given type.
        /// </summary>
        private bool IsConfigured(GatewayConfigurationType type = GatewayConfigurationType.IZtdControllerScriptLocation)
        {
            return GlobalData.IsGatewayDevice &&
                   GlobalData.GatewayConfigurations?.Any(x => x.ConfigurationType == type) == true;
        }

        /// <summary>
        /// Cancels outside the lock; ObjectDisposedException is swallowed because Start or
        /// StopWorkerAsync may dispose the captured source between reading it and cancelling it.
        /// </summary>
        private void RequestStop()
        {
            CancellationTokenSource? cts;
            lock (_lifecycleLock)
            {
                // Stays true until StopWorkerAsync clears it or a later Start finds the worker
                // ended, so Start cannot slip in between cancelling and the native stop.
                _stopRequested = true;
                cts = _cts;
            }

            try
            {
                cts?.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// If the wait is cancelled, the exception leaves before the try block, so the semaphore is
        /// correctly not released.
        /// </summary>
        private async Task StopWorkerAsync(CancellationToken cancellationToken)
        {
            await _stopSemaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                Task? workerTask;
                lock (_lifecycleLock)
                {
                    _stopInProgress = true;
                    workerTask = _workerTask;
                }

                // Cancel first so the worker can end before the native process is stopped.
                RequestStop();

                if (workerTask is not null)
                {
                    try
                    {
                        // A caller cancellation ends the wait by throwing, and both filters let
                        // that propagate; the worker's own cancellation is absorbed, and any other
                        // worker failure is logged while the native stop still goes ahead.
                        await workerTask.WaitAsync(cancellationToken).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested && workerTask.IsCanceled)
                    {
                    }
                    catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
                    {
                        _logger.LogError(ex, "IZtdService: Worker-Task endete mit einem Fehler; nativer Stop wird erneut versucht.");
                    }
                }

                // If this throws, the cleanup below is skipped and _nativeStopUnconfirmed stays 1,
                // which keeps Start refused until a later stop succeeds.
                await StopServiceAndVerifyAsync(cancellationToken).ConfigureAwait(false);

                lock (_lifecycleLock)
                {
                    // Drops the references only when the field still holds the same finished task,
                    // so a different or still-running worker is never orphaned.
                    if (ReferenceEquals(_workerTask, workerTask) &&
                        (workerTask is null || workerTask.IsCompleted))
                    {
                        _cts?.Dispose();
                        _cts = null;
                        _workerTask = null;
                    }

                    _stopRequested = false;
                    _stopInProgress = false;
                }

                _logger.LogInformation("IZtdService vollstaendig gestoppt (Worker, Monitor und nativer Prozess).");
            }
            finally
            {
                // Resets the flags on every exit, including failures, so a failed stop does not
                // leave Start blocked by _stopInProgress.
                lock (_lifecycleLock)
                {
                    _stopRequested = false;
                    _stopInProgress = false;
                }

                _stopSemaphore.Release();
            }
        }

        /// <summary>
        /// Counts as success only when StopAsync succeeds and the status that follows shows neither
        /// a running process nor a monitor; any failure, cancellation included, sets the
        /// unconfirmed flag to 1 and rethrows.
        /// </summary>
        private async Task StopServiceAndVerifyAsync(CancellationToken cancellationToken)
        {
            try
            {
                ProcessOperationResult stopResult = await _ztdService.StopAsync(cancellationToken).ConfigureAwait(false);
                if (!stopResult.IsSuccess)
                {
                    throw new InvalidOperationException($"ZTDController.StopAsync fehlgeschlagen. Code={stopResult.Code}");
                }

                ZTDStatus status = await _ztdService.GetStatusAsync(cancellationToken).ConfigureAwait(false);
                if (status.IsRunning || status.IsMonitoring)
                {
                    throw new InvalidOperationException(
                        $"ZTD nach Stop noch aktiv: PID={status.ProcessId}, " +
                        $"IsRunning={status.IsRunning}, IsMonitoring={status.IsMonitoring}");
                }

                Interlocked.Exchange(ref _nativeStopUnconfirmed, 0);
                _logger.LogInformation("ZTDController: Monitor und nativer Prozess gestoppt.");
            }
            catch
            {
                Interlocked.Exchange(ref _nativeStopUnconfirmed, 1);
                throw;
            }
        }

        /// <summary>
        /// Loops until cancelled, each pass checking configuration, the controller's state and then
        /// waiting; every exit path, including loss of configuration, ends in the verified native
        /// stop in the finally block.
        /// </summary>
        protected async Task RunAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("welreTix.Agent ZeroTouchDeploymentWorkerService Events started");

            // Tracks whether this loop started or adopted a controller, which decides between
            // polling the monitor and starting a new one.
            bool controllerStarted = false;

            try
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    if (!IsConfigured(GatewayConfigurationType.IZtdControllerScriptLocation) ||
                        !IsConfigured(GatewayConfigurationType.IZtdControllerDisableKeypad))
                    {
                        _logger.LogInformation("IZtdService: Gateway/ZTD-Konfiguration nicht mehr aktiv.");
                        return;
                    }

                    try
                    {
                        // If the monitor has ended, stop any remaining native process
                        // before starting the controller again.
                        if (controllerStarted)
                        {
                            ZTDStatus status = await _ztdService.GetStatusAsync(stoppingToken).ConfigureAwait(false);
                            if (!status.IsMonitoring)
                            {
                                _logger.LogWarning("IZtdService: ZTD monitor ended unexpectedly. Stopping any remaining native process.");
                                await StopServiceAndVerifyAsync(stoppingToken).ConfigureAwait(false);
                                controllerStarted = false;
                            }
                        }

                        if (!controllerStarted)
                        {
                            // A previous stop may have failed even though the in-memory
                            // state believed it succeeded. Do not add a second wrapper.
                            if (Volatile.Read(ref _nativeStopUnconfirmed) != 0)
                            {
                                await StopServiceAndVerifyAsync(stoppingToken).ConfigureAwait(false);
                            }

                            ZTDStatus status = await _ztdService.GetStatusAsync(stoppingToken).ConfigureAwait(false);
                            if (status.IsMonitoring)
                            {
                                // Adopt an existing monitor. Native recovery remains armed
                                // until we observe a successful shutdown.
                                Interlocked.Exchange(ref _nativeStopUnconfirmed, 1);
                                controllerStarted = true;
                                _logger.LogInformation("IZtdService: Vorhandener ZTD-Monitor erkannt, PID={ProcessId}.", status.ProcessId);
                            }
                            else if (status.IsRunning)
                            {
                                _logger.LogWarning("IZtdService: Nativer ZTD-Prozess ohne Monitor gefunden. Der Controller wird zurueckgesetzt.");
                                await StopServiceAndVerifyAsync(stoppingToken).ConfigureAwait(false);
                            }
                            else
                            {
                                // From the first spawn attempt onward, any exit needs verification.
                                Interlocked.Exchange(ref _nativeStopUnconfirmed, 1);

                                ProcessOperationResult startResult = await _ztdService.StartAsync(
                                    new ZTDConfiguration
                                    {
                                        EnableArm64 = true,
                                        Arm64UseShim = true
                                    },
                                    stoppingToken).ConfigureAwait(false);

                                if (startResult.IsSuccess)
                                {
                                    controllerStarted = true;
                                    _logger.LogInformation("IZtdService: ZTDController gestartet. PID={ProcessId}", startResult.ProcessId);
                                }
                                else
                                {
                                    _logger.LogWarning("IZtdService: ZTDController.StartAsync fehlgeschlagen. Code={Code}. Bereinigung vor naechstem Versuch.", startResult.Code);
                                    // After a failed start the cleanup runs here, and the next
                                    // pass retries once the delay has passed.
                                    await StopServiceAndVerifyAsync(stoppingToken).ConfigureAwait(false);
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
                    {
                        return;
                    }
                    catch (Exception ex)
                    {
                        // Other errors are logged and the loop carries on after the delay rather
                        // than ending the worker.
                        _logger.LogError(ex, "IZtdService: Fehler beim Bearbeiten/Starten der ZTD-Komponente.");
                    }

                    // ZtdTaskDelay is in milliseconds; a value of 0 or below falls back to 1000.
                    int delay = GlobalData.ZtdTaskDelay > 0 ? GlobalData.ZtdTaskDelay : 1000;
                    // Cancellation during the delay throws, and the outer filtered catch turns
                    // that into a normal return.
                    await Task.Delay(delay, stoppingToken).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
            {
                return;
            }
            finally
            {
                // Last resort cleanup from inside the worker itself. If this fails,
                // native recovery deliberately remains active.
                using var cleanupCts = new CancellationTokenSource(NativeCleanupTimeout);
                try
                {
                    await StopServiceAndVerifyAsync(cleanupCts.Token).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "IZtdService: Nativer ZTD-Prozess konnte beim Worker-Ende nicht verifiziert gestoppt werden.");
                    // The rethrow faults the worker task, so StopWorkerAsync logs it and tries the
                    // native stop again, and Start logs it before launching a new worker.
                    throw;
                }
                finally
                {
                    _logger.LogInformation("welreTix.Agent ZeroTouchDeploymentWorkerService worker task beendet.");
                }
            }
        }
    }
}
