/*
 * Starts one external process through the deployment service and keeps it running until cancelled.
 * RunAsync turns the configuration into a run request and makes the first start. It then stays in
 * a monitor loop that polls the owned process id, re-checks the firewall for the port on a timer,
 * and restarts the process under a sliding-window limit. StopAsync shares the linked cancellation
 * source and the stored process id with that loop: it cancels the loop first, then stops the
 * process.
 */
using Lww.Application;
using Lww.Configuration;
using Lww.Models;
using welreTix.netcore;
using welreTix.netcore.Controller.ProcessService;
using welreTix.netcore.Controller;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Linq;
using NLog;
using System.Threading;
using System.Threading.Tasks;

namespace Lww.Worker;

public sealed class LwwWorker : lww.ILwwWorker
{
    private readonly ILwwDeploymentService _deploymentService;
    private readonly IMultiInstanceProcessService _processService;
    private readonly LwwWorkerOptions _options;
    private readonly ILogger<LwwWorker> _logger;
    /// <summary>
    /// Timestamps of restart attempts, oldest first, so trimming from the front leaves exactly the
    /// attempts inside RestartWindow.
    /// </summary>
    private readonly Queue<DateTimeOffset> _restartAttempts;
    /// <summary>
    /// Id of the process this worker started; null means none is owned, which sends the monitor
    /// loop down the restart path and makes StopAsync return early.
    /// </summary>
    private int? _processId;
    /// <summary>
    /// Starts at MinValue so the check is due on the first loop pass unless a successful start
    /// pushes it one interval ahead.
    /// </summary>
    private DateTimeOffset _nextFirewallVerification;
    /// <summary>
    /// Set only while RunAsync is active, so StopAsync can end the monitor loop from outside.
    /// </summary>
    private CancellationTokenSource? _monitorCancellation;

    public bool IsRunning { get; set; }

    public LwwWorker(
        ILwwDeploymentService deploymentService,
        IMultiInstanceProcessService processService,
        IOptions<LwwWorkerOptions> options,
        ILogger<LwwWorker> logger)
    {
        ArgumentNullException.ThrowIfNull(deploymentService);
        ArgumentNullException.ThrowIfNull(processService);
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(logger);

        _deploymentService = deploymentService;
        _processService = processService;
        _options = options.Value;
        _logger = logger;
        _restartAttempts = new Queue<DateTimeOffset>();
        _nextFirewallVerification = DateTimeOffset.MinValue;
    }

    public async Task RunAsync(LwwConfiguration configuration, CancellationToken cancellationToken)
    {
        // A second call while running returns immediately and leaves the running loop and its
        // state untouched.
        if (IsRunning)
        {
            _logger.LogDebug("LWW worker is already running");
            return ;
        }

        ArgumentNullException.ThrowIfNull(configuration);

        IsRunning = true;
        // Linked to the caller's token so that either caller cancellation or StopAsync ends
        // monitoring; the using disposes it when RunAsync exits.
        using var monitorCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        _monitorCancellation = monitorCancellation;
        try
        {
            var request = CreateRequest(configuration);

            _logger.LogInformation("LWW worker is starting on operating system {OperatingSystem}", GetOperatingSystemName());
            // Only the initial start may stop existing processes; restarts pass false.
            var startResult = await _deploymentService.StartAsync(request, _options.StopAllExistingProcessesOnStartup, cancellationToken);
            // A failed first start does not end the worker: with no process id, the loop's first
            // pass goes straight to RestartAsync.
            if (startResult.Code != ProcessOperationCode.Success)
            {
                _processId = null;
                _logger.LogError("Initial LWW startup failed with operation code {OperationCode}", startResult.Code);
                await MonitorAndRestartAsync(request, monitorCancellation.Token);
                return ;
            }

            _processId = startResult.ProcessId;
            _nextFirewallVerification = DateTimeOffset.UtcNow + _options.FirewallVerificationInterval;
            _logger.LogInformation("LWW process started successfully with process identifier {ProcessId}", _processId);

            await MonitorAndRestartAsync(request, monitorCancellation.Token);
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested || monitorCancellation.IsCancellationRequested)
        {
            _logger.LogInformation("LWW worker monitoring was cancelled");
            return ;
        }
        finally
        {
            // Clearing both values here lets a later RunAsync start again, whether the loop ended
            // normally, by cancellation or by an exception.
            _monitorCancellation = null;
            IsRunning = false;
        }
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        // Cancelling before the stop keeps the loop from seeing the process gone and restarting
        // it.
        _monitorCancellation?.Cancel();

        if (!_processId.HasValue)
        {
            _logger.LogDebug("No owned LWW process is currently running");
            return ;
        }

        var processId = _processId.Value;
        _logger.LogInformation("LWW worker is stopping owned process {ProcessId}", processId);
        // The id is cleared only after the stop call returns, so if it throws, the process is
        // still recorded as owned.
        await _processService.StopAsync(processId, cancellationToken);
        _processId = null;
        // The monitor loop in RunAsync has been cancelled above; RunAsync clears IsRunning once
        // the loop has ended.
        _logger.LogInformation("Owned LWW process {ProcessId} has been stopped", processId);
    }

    private LwwRunRequest CreateRequest(LwwConfiguration configuration)
    {
        var r = new LwwRunRequest
        {
            Port = configuration.Port,
            Username = configuration.Username,
            Password = configuration.Password,
            BinaryFileName = configuration.BinaryFileName,
        };

        // With no configured bind IP, the device adapter cache is filled synchronously (blocking)
        // if empty. The first adapter in LAN or WAN category with status UP is then used. If none
        // matches, BindIp stays unset.
        if (string.IsNullOrEmpty(configuration.BindIp))
        {
            if (GlobalData.CurrentLocalCache.ActualDeviceCache.LocalAdaptersCache == null)
            {
                var controller = new AdapterInfoController(_logger);
                controller.CheckAdapters().GetAwaiter().GetResult();
            }
            var adapter = GlobalData.CurrentLocalCache.ActualDeviceCache.LocalAdaptersCache.FirstOrDefault(x=>(x.AdapterNetworkCategory == welreTix.netcore.Data.NetworkCategory.LAN || x.AdapterNetworkCategory == welreTix.netcore.Data.NetworkCategory.WAN) && x.ConnectionStatus == welreTix.netcore.Enum.ConnectivityStatus.UP);
            if (adapter != null)
            {
                r.BindIp = adapter.IpAddress;
            }
        }
        else
        {
            r.BindIp = configuration.BindIp;
        }
        // An empty folder falls back to the agent's shared-files path.
        if (string.IsNullOrEmpty(configuration.Folder))
        {
            r.Folder = GlobalData.PATH_AGENT_PROVIDE_SHARE_FILES;
        }
        else
        {
            r.Folder = configuration.Folder;
        }

            return r;
    }

    private async Task MonitorAndRestartAsync(LwwRunRequest request, CancellationToken cancellationToken)
    {
        // Cancellation during a delay throws OperationCanceledException, which RunAsync catches;
        // the while condition only covers cancellation between awaits.
        while (!cancellationToken.IsCancellationRequested)
        {
            await VerifyFirewallWhenDueAsync(request.Port, cancellationToken);

            if (_processId.HasValue && await _processService.IsRunningAsync(_processId.Value, cancellationToken))
            {
                await Task.Delay(_options.ProcessMonitorInterval, cancellationToken);
                continue;
            }

            if (_processId.HasValue)
            {
                _logger.LogWarning("Owned LWW process {ProcessId} is no longer running", _processId.Value);
                _processId = null;
            }

            await RestartAsync(request, cancellationToken);
            // The delay after a restart gives the new process one monitor interval before it is
            // polled.
            await Task.Delay(_options.ProcessMonitorInterval, cancellationToken);
        }
    }

    private async Task RestartAsync(LwwRunRequest request, CancellationToken cancellationToken)
    {
        var timestamp = DateTimeOffset.UtcNow;
        RemoveExpiredRestartAttempts(timestamp);

        // Example: with MaximumRestarts 3 and a 10-minute window, attempts at minutes 0, 2 and 4
        // fill the queue. At minute 5 the worker waits RestartCooldown, empties the queue and
        // returns without starting. The next loop pass then restarts with a fresh count.
        if (_restartAttempts.Count >= _options.MaximumRestarts)
        {
            _logger.LogError(
                "LWW restart limit exceeded. RestartCount: {RestartCount}, RestartWindowSeconds: {RestartWindowSeconds}, CooldownSeconds: {CooldownSeconds}",
                _restartAttempts.Count, _options.RestartWindow.TotalSeconds, _options.RestartCooldown.TotalSeconds);

            await Task.Delay(_options.RestartCooldown, cancellationToken);
            _restartAttempts.Clear();
            return ;
        }

        // The attempt is counted before it runs, so failed starts also use up the limit.
        _restartAttempts.Enqueue(timestamp);
        _logger.LogWarning("LWW process is not running. Restart attempt {RestartAttempt} of {MaximumRestarts}", _restartAttempts.Count, _options.MaximumRestarts);

        await Task.Delay(_options.RestartDelay, cancellationToken);

        var restartResult = await _deploymentService.StartAsync(request, false, cancellationToken);
        if (restartResult.Code != ProcessOperationCode.Success)
        {
            _processId = null;
            _logger.LogError("LWW restart failed with operation code {OperationCode}", restartResult.Code);
            return ;
        }

        _processId = restartResult.ProcessId;
        _logger.LogInformation("LWW process restarted successfully with process identifier {ProcessId}", _processId);
    }

    private async Task VerifyFirewallWhenDueAsync(int port, CancellationToken cancellationToken)
    {
        var now = DateTimeOffset.UtcNow;
        if (now < _nextFirewallVerification)
        {
            return ;
        }

        var firewallResult = await _deploymentService.EnsureFirewallAsync(port, cancellationToken);
        // The next check is scheduled even on failure, so a failed verification is retried only
        // after a full interval. The interval is measured from the time taken before the await.
        _nextFirewallVerification = now + _options.FirewallVerificationInterval;

        if (firewallResult.Code != ProcessOperationCode.Success)
        {
            _logger.LogError("Periodic firewall verification failed with operation code {OperationCode}", firewallResult.Code);
            return ;
        }

        _logger.LogDebug("Periodic firewall verification completed successfully for TCP port {Port}", port);
    }

    private void RemoveExpiredRestartAttempts(DateTimeOffset now)
    {
        // Only entries strictly older than the window edge are removed. Example: with a 10-minute
        // window at 12:00, an attempt at 11:50 exactly is kept.
        var oldest = now - _options.RestartWindow;
        while (_restartAttempts.Count > 0 && _restartAttempts.Peek() < oldest)
        {
            _restartAttempts.Dequeue();
        }
    }

    private LwwRunRequest CreateRequest()
    {
        return new LwwRunRequest
        {
            Folder = _options.Folder,
            Port = _options.Port,
            Username = _options.Username,
            Password = _options.Password,
            BindIp = _options.BindIp
        };
    }

    /// <summary>
    /// Used only for the startup log message; any platform other than Windows or Linux is reported
    /// as Unsupported.
    /// </summary>
    private static string GetOperatingSystemName()
    {
        if (OperatingSystem.IsWindows()) return "Windows";
        if (OperatingSystem.IsLinux()) return "Linux";
        return "Unsupported";
    }
}
