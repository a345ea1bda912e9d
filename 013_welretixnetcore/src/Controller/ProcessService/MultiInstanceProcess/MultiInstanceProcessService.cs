using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Controller.ProcessService.MultiInstanceProcess;

/// <summary>
/// Starts and stops the processes the agent owns, one instance per profile. A process id counts
/// as owned only while the process behind it has the start time and path recorded at launch, so a
/// reused id is never taken for (or stopped as) an owned process.
/// </summary>
public sealed class MultiInstanceProcessService : IMultiInstanceProcessService, ITrackedProcessService, IProcessLaunchModeService
{
    private sealed record OwnedRun(OwnedProcessIdentity Root, string ProcessName, string LaunchToken);

    private static readonly TimeSpan StartTimeTolerance = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan StopTimeout = TimeSpan.FromSeconds(10);

    private readonly ConcurrentDictionary<int, OwnedRun> _owned = new();
    private readonly ILogger<MultiInstanceProcessService> _logger;

    public MultiInstanceProcessService(ILogger<MultiInstanceProcessService> logger)
    {
        _logger = logger;
    }

    public Task<ProcessOperationResult> StartAsync(string executablePath, string workingDirectory, IReadOnlyCollection<string> arguments, string processName, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ProcessStartInfo startInfo = new(executablePath)
        {
            WorkingDirectory = string.IsNullOrEmpty(workingDirectory) ? Path.GetDirectoryName(executablePath) : workingDirectory,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        foreach (string argument in arguments ?? Array.Empty<string>())
        {
            startInfo.ArgumentList.Add(argument);
        }
        try
        {
            using Process process = Process.Start(startInfo);
            if (process == null)
            {
                return Task.FromResult(ProcessOperationResult.Failure(ProcessOperationCode.NotRunning, "Process could not be started."));
            }
            OwnedProcessIdentity root = new(process.Id, process.StartTime.ToUniversalTime(), Path.GetFullPath(executablePath));
            _owned[process.Id] = new OwnedRun(root, processName, Guid.NewGuid().ToString("N"));
            _logger.LogInformation("Prozess gestartet. Name={ProcessName}, Pid={ProcessId}", processName, process.Id);
            return Task.FromResult(ProcessOperationResult.Success("The process was started.", process.Id));
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            _logger.LogError("Prozessstart fehlgeschlagen. Name={ProcessName}, Fehlertyp={ErrorType}", processName, ex.GetType().Name);
            return Task.FromResult(ProcessOperationResult.Failure(ProcessOperationCode.NotRunning, ex.Message));
        }
    }

    public async Task<ProcessOperationResult> StopAsync(int processId, CancellationToken cancellationToken = default)
    {
        if (!_owned.TryGetValue(processId, out OwnedRun run))
        {
            return ProcessOperationResult.Failure(ProcessOperationCode.NotRunning, "The process is not owned by the agent.");
        }
        using Process process = OpenOwned(run.Root);
        if (process == null)
        {
            _owned.TryRemove(processId, out _);
            return ProcessOperationResult.Success("The process has already exited.", processId);
        }
        try
        {
            process.Kill(entireProcessTree: true);
            using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timeout.CancelAfter(StopTimeout);
            await process.WaitForExitAsync(timeout.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            return ProcessOperationResult.Failure(ProcessOperationCode.ProcessStopFailed, "The process did not exit in time.");
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            if (!process.HasExited)
            {
                return ProcessOperationResult.Failure(ProcessOperationCode.ProcessStopFailed, ex.Message);
            }
        }
        _owned.TryRemove(processId, out _);
        _logger.LogInformation("Prozess beendet. Name={ProcessName}, Pid={ProcessId}", run.ProcessName, processId);
        return ProcessOperationResult.Success("The process was stopped.", processId);
    }

    public Task<bool> IsRunningAsync(int processId, CancellationToken cancellationToken = default)
    {
        if (!_owned.TryGetValue(processId, out OwnedRun run))
        {
            return Task.FromResult(false);
        }
        using Process process = OpenOwned(run.Root);
        return Task.FromResult(process != null);
    }

    public Task<OwnedRunSnapshot?> ExportAsync(int processId, CancellationToken cancellationToken = default)
    {
        if (!_owned.TryGetValue(processId, out OwnedRun run))
        {
            return Task.FromResult<OwnedRunSnapshot?>(null);
        }
        return Task.FromResult<OwnedRunSnapshot?>(new OwnedRunSnapshot(processId, run.ProcessName, run.LaunchToken, new List<OwnedProcessIdentity> { run.Root }));
    }

    public Task<bool> RestoreAsync(OwnedRunSnapshot snapshot, CancellationToken cancellationToken = default)
    {
        OwnedProcessIdentity root = snapshot?.Members?.FirstOrDefault(x => x.ProcessId == snapshot.RuntimeProcessId);
        if (root == null)
        {
            return Task.FromResult(false);
        }
        using Process process = OpenOwned(root);
        if (process == null)
        {
            return Task.FromResult(false);
        }
        _owned[root.ProcessId] = new OwnedRun(root, snapshot.ProcessName, snapshot.LaunchToken);
        return Task.FromResult(true);
    }

    /// <summary>
    /// The live process behind an identity, or null when it has exited or the id now belongs to
    /// another process.
    /// </summary>
    private static Process OpenOwned(OwnedProcessIdentity identity)
    {
        Process process = null;
        try
        {
            process = Process.GetProcessById(identity.ProcessId);
            if (!process.HasExited && (process.StartTime.ToUniversalTime() - identity.StartTimeUtc).Duration() <= StartTimeTolerance)
            {
                return process;
            }
        }
        catch (Exception ex) when (ex is ArgumentException or InvalidOperationException or System.ComponentModel.Win32Exception)
        {
        }
        process?.Dispose();
        return null;
    }
}
