using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using welreTix.netcore.Controller.ProcessService;
using ZTD.Models;

namespace ZTD.Services;

/// <summary>
/// Runs the native PXE/ZTD component of a gateway: prepares its assets (x64 shim, ARM64, MacBoot),
/// builds its command line, starts it as a tracked process and keeps it running with a monitor
/// that restarts it (at most MaximumRestarts within RestartWindow, then waits RestartCooldown).
/// </summary>
public sealed class ZTDController : IZtdService
{
    private readonly ILogger<ZTDController> _logger;
    private readonly ZTDAssetService _assetService;
    private readonly ZTDArgumentBuilder _argumentBuilder;
    private readonly ITrackedProcessService _processes;
    private readonly SemaphoreSlim _gate = new(1, 1);

    private CancellationTokenSource _monitorCts;
    private Task _monitorTask;
    private int? _processId;
    private int _restartCount;

    public ZTDController(ILogger<ZTDController> logger, ZTDAssetService assetService, ZTDArgumentBuilder argumentBuilder, ITrackedProcessService processes)
    {
        _logger = logger;
        _assetService = assetService;
        _argumentBuilder = argumentBuilder;
        _processes = processes;
    }

    public async Task<ProcessOperationResult> StartAsync(ZTDConfiguration configuration, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (_monitorTask is { IsCompleted: false })
            {
                return ProcessOperationResult.Failure(ProcessOperationCode.AlreadyRunning, "ZTD monitor is already running.");
            }

            string assetDirectory = string.IsNullOrWhiteSpace(configuration.AssetsDirectory) ? configuration.RootPath : configuration.AssetsDirectory;
            string runtimeDirectory = ZTDBootAssetService.ResolveConfiguredPath(assetDirectory, configuration.RuntimeDirectory);
            Directory.CreateDirectory(runtimeDirectory);

            ZTDPreparedAssets prepared = configuration.UseShim
                ? await _assetService.PrepareAsync(configuration, assetDirectory, runtimeDirectory, cancellationToken).ConfigureAwait(false)
                : null;
            configuration = await ZTDArm64AssetService.PrepareAsync(assetDirectory, runtimeDirectory, configuration, cancellationToken).ConfigureAwait(false);
            await ZTDMacBootService.PrepareAsync(assetDirectory, configuration, cancellationToken).ConfigureAwait(false);

            IReadOnlyCollection<string> arguments = _argumentBuilder.Build(configuration, prepared, assetDirectory);
            string executable = Path.Combine(assetDirectory, configuration.ExecutableName + (OperatingSystem.IsWindows() ? ".exe" : string.Empty));

            ProcessOperationResult result = await StartProcessAsync(executable, assetDirectory, arguments, configuration, cancellationToken).ConfigureAwait(false);
            if (!result.IsSuccess)
            {
                return result;
            }

            _restartCount = 0;
            _monitorCts = new CancellationTokenSource();
            CancellationToken monitorToken = _monitorCts.Token;
            _monitorTask = Task.Run(() => MonitorAsync(executable, assetDirectory, arguments, configuration, monitorToken));
            return result;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<ProcessOperationResult> StopAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            if (_monitorCts is not null)
            {
                _monitorCts.Cancel();
                try
                {
                    await _monitorTask.WaitAsync(cancellationToken).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                }
                _monitorCts.Dispose();
                _monitorCts = null;
                _monitorTask = null;
            }

            if (_processId is int pid && await _processes.IsRunningAsync(pid, cancellationToken).ConfigureAwait(false))
            {
                ProcessOperationResult stopped = await _processes.StopAsync(pid, cancellationToken).ConfigureAwait(false);
                if (!stopped.IsSuccess)
                {
                    return stopped;
                }
            }
            _processId = null;
            return ProcessOperationResult.Success("ZTD stopped.");
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<ZTDStatus> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        int? pid = _processId;
        bool running = pid is int id && await _processes.IsRunningAsync(id, cancellationToken).ConfigureAwait(false);
        return new ZTDStatus
        {
            IsMonitoring = _monitorTask is { IsCompleted: false },
            IsRunning = running,
            ProcessId = running ? pid : null,
            RestartCount = _restartCount
        };
    }

    private async Task<ProcessOperationResult> StartProcessAsync(string executable, string assetDirectory, IReadOnlyCollection<string> arguments, ZTDConfiguration configuration, CancellationToken cancellationToken)
    {
        ProcessOperationResult result = await _processes.StartAsync(executable, assetDirectory, arguments, configuration.BackgroundProcessName, cancellationToken).ConfigureAwait(false);
        if (result.IsSuccess)
        {
            _processId = result.ProcessId;
            _logger.LogInformation("ZTDController: {Executable} started, PID={ProcessId}.", executable, result.ProcessId);
            // The component writes its ini on startup; the MacBoot settings go in once it is stable.
            _ = ApplyIniAsync(configuration, cancellationToken);
        }
        else
        {
            _logger.LogWarning("ZTDController: start of {Executable} failed: {Code} {Message}", executable, result.Code, result.Message);
        }
        return result;
    }

    private async Task ApplyIniAsync(ZTDConfiguration configuration, CancellationToken cancellationToken)
    {
        try
        {
            await ZTDMacBootService.ApplyIniAsync(configuration, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "ZTDController: MacBoot settings could not be applied.");
        }
    }

    private async Task MonitorAsync(string executable, string assetDirectory, IReadOnlyCollection<string> arguments, ZTDConfiguration configuration, CancellationToken cancellationToken)
    {
        Queue<DateTime> restarts = new();
        while (!cancellationToken.IsCancellationRequested)
        {
            await Task.Delay(configuration.MonitorInterval, cancellationToken).ConfigureAwait(false);
            if (_processId is int pid && await _processes.IsRunningAsync(pid, cancellationToken).ConfigureAwait(false))
            {
                continue;
            }

            while (restarts.Count > 0 && DateTime.UtcNow - restarts.Peek() > configuration.RestartWindow)
            {
                restarts.Dequeue();
            }
            if (restarts.Count >= configuration.MaximumRestarts)
            {
                _logger.LogWarning("ZTDController: restart limit reached; waiting {Cooldown}.", configuration.RestartCooldown);
                await Task.Delay(configuration.RestartCooldown, cancellationToken).ConfigureAwait(false);
                restarts.Clear();
            }

            await Task.Delay(configuration.RestartDelay, cancellationToken).ConfigureAwait(false);
            restarts.Enqueue(DateTime.UtcNow);
            _restartCount++;
            await StartProcessAsync(executable, assetDirectory, arguments, configuration, cancellationToken).ConfigureAwait(false);
        }
    }
}
