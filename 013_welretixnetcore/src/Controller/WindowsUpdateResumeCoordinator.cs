/*
 * Runs one Windows Update deployment as a persisted state machine that carries on across reboots.
 * QueueAsync stores a deployment as Pending unless a different, unfinished one is already stored.
 * Each ResumeAsync call reads the stored record and decides whether to keep waiting for a reboot,
 * complete a verified feature upgrade, fail on a limit, or run one install attempt through a new
 * controller; it then persists the resulting state. Storage, boot time, reboot-pending, version
 * checks and controller creation all come from delegates in WindowsUpdateResumeDependencies. One
 * semaphore keeps queueing and resuming from overlapping.
 */
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.Versioning;
using welreTix.netcore.Data;
using welreTix.netcore.Helper;
using welreTix.netcore.Controller;
using Microsoft.Extensions.Logging;
using WUApiLib;

namespace welreTix.netcore.Controller;

[Serializable]
public class WindowsUpdateHistorySyncData
{
    public string SyncKey { get; set; }

    public string Title { get; set; }
    public string Kb { get; set; }
    public DateTime Date { get; set; }
    public int Operation { get; set; }
    public int ResultCode { get; set; }
    public int HResult { get; set; }
    public string SupportUrl { get; set; }
}

public class WindowsUpdateJsonStrings
{
    public string InstalledUpdatesJson { get; set; }

    public string NotInstalledUpdatesJson { get; set; }

    public string NotInstalledRecurringUpdatesJson { get; set; }

    public string OptionalNotInstalledUpdatesJson { get; set; }
}

public sealed class WindowsUpdateResumeCoordinator
{
    private readonly ILogger<object> logger;
    private readonly Func<PendingWindowsUpdateDeploymentData> readPending;
    private readonly Func<PendingWindowsUpdateDeploymentData, CancellationToken, Task<bool>> persistPendingAsync;
    /// <summary>
    /// Compared with the boot time saved on entering WaitingForReboot to tell whether the machine
    /// has restarted since then.
    /// </summary>
    private readonly Func<DateTimeOffset> readBootTimeUtc;
    private readonly Func<bool> isRebootPending;
    private readonly Func<string, CancellationToken, Task<bool>> verifyWindowsVersionAsync;
    private readonly Func<WindowsUpdateController> createController;
    /// <summary>
    /// One permit shared by QueueAsync and ResumeAsync, so only one of them reads and rewrites the
    /// stored deployment at a time.
    /// </summary>
    private readonly SemaphoreSlim operationGate = new(1, 1);

    /// <summary>
    /// Checked before each install attempt: with 12, a deployment whose AttemptCount is already 12
    /// is marked Failed instead of trying again.
    /// </summary>
    public int MaximumAttempts { get; init; } = 12;
    public int MaximumReboots { get; init; } = 8;

    /// <summary>
    /// Every delegate is required; a missing one throws ArgumentNullException here, so later calls
    /// never null-check them.
    /// </summary>
    public WindowsUpdateResumeCoordinator(WindowsUpdateResumeDependencies dependencies)
    {
        ArgumentNullException.ThrowIfNull(dependencies);
        logger = dependencies.Logger ?? throw new ArgumentNullException(nameof(dependencies.Logger));
        readPending = dependencies.ReadPending ?? throw new ArgumentNullException(nameof(dependencies.ReadPending));
        persistPendingAsync = dependencies.PersistPendingAsync ?? throw new ArgumentNullException(nameof(dependencies.PersistPendingAsync));
        readBootTimeUtc = dependencies.ReadBootTimeUtc ?? throw new ArgumentNullException(nameof(dependencies.ReadBootTimeUtc));
        isRebootPending = dependencies.IsRebootPending ?? throw new ArgumentNullException(nameof(dependencies.IsRebootPending));
        verifyWindowsVersionAsync = dependencies.VerifyWindowsVersionAsync ?? throw new ArgumentNullException(nameof(dependencies.VerifyWindowsVersionAsync));
        createController = dependencies.CreateController ?? throw new ArgumentNullException(nameof(dependencies.CreateController));
    }

    public async Task<bool> QueueAsync(
        PendingWindowsUpdateDeploymentData deployment,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(deployment);

        // Unlike ResumeAsync, queueing waits for the gate instead of giving up when it is busy.
        await operationGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var existing = readPending();
            // Only a different, unfinished deployment blocks queueing. The same DeploymentId can
            // be queued again and is reset to Pending whatever its state, and a Completed or
            // Failed record is overwritten.
            if (existing is not null
                && existing.DeploymentId != deployment.DeploymentId
                && existing.State is not (WindowsUpdateDeploymentState.Completed or WindowsUpdateDeploymentState.Failed))
            {
                throw new InvalidOperationException("Another Windows Update deployment is still pending.");
            }

            deployment.State = WindowsUpdateDeploymentState.Pending;
            deployment.UpdatedAtUtc = DateTimeOffset.UtcNow;
            // Returns whether storage accepted the record; the in-memory object is changed either
            // way.
            return await persistPendingAsync(deployment, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            operationGate.Release();
        }
    }

    public async Task<WindowsUpdateDeploymentState?> ResumeAsync(
        CancellationToken cancellationToken = default)
    {
        // A zero timeout makes this return null at once while a queue or another resume holds the
        // gate, the same null as when nothing is stored.
        if (!await operationGate.WaitAsync(0, cancellationToken).ConfigureAwait(false))
        {
            return null;
        }

        try
        {
            var deployment = readPending();
            if (deployment is null)
            {
                return null;
            }

            // Terminal states are reported without persisting anything.
            if (deployment.State is WindowsUpdateDeploymentState.Completed or WindowsUpdateDeploymentState.Failed)
            {
                return deployment.State;
            }

            var currentBoot = readBootTimeUtc();
            // Five seconds of slack allow for small differences between boot-time readings. For
            // example, with a saved boot at 08:00:00, a reading of 08:00:03 still counts as the
            // same boot and keeps waiting, while 09:10:00 proceeds.
            if (deployment.State == WindowsUpdateDeploymentState.WaitingForReboot
                && deployment.LastBootTimeUtc.HasValue
                && currentBoot <= deployment.LastBootTimeUtc.Value.AddSeconds(5))
            {
                logger.LogInformation("Windows Update deployment {DeploymentId} waits for reboot.", deployment.DeploymentId);
                return deployment.State;
            }

            // After a restart, a reboot the OS still reports as pending keeps the deployment
            // waiting, and no attempt is counted.
            if (deployment.State == WindowsUpdateDeploymentState.WaitingForReboot && isRebootPending())
            {
                logger.LogWarning("Windows Update deployment {DeploymentId} still requires a reboot.", deployment.DeploymentId);
                return deployment.State;
            }

            // This runs before the limit check and in any non-terminal state, so an upgrade
            // already on the target version completes even when its limits are used up.
            if (deployment.IsFeatureUpgrade
                && await verifyWindowsVersionAsync(deployment.TargetWindowsVersion, cancellationToken).ConfigureAwait(false))
            {
                return await CompleteAsync(deployment, cancellationToken).ConfigureAwait(false);
            }

            // A Verifying deployment whose version check failed gets no special case and falls
            // through to here, then to another install attempt.
            if (deployment.AttemptCount >= MaximumAttempts
                || deployment.RebootCount >= MaximumReboots)
            {
                deployment.LastError = "Windows Update deployment exceeded its configured safety limit.";
                return await TransitionAsync(deployment, WindowsUpdateDeploymentState.Failed, cancellationToken).ConfigureAwait(false);
            }

            // The attempt is counted and Installing is stored before installing, so an attempt cut
            // off by a crash or restart still counts. A stored Installing state then just leads to
            // another attempt on the next resume.
            deployment.AttemptCount++;
            if (!await TransitionPersistedAsync(deployment, WindowsUpdateDeploymentState.Installing, cancellationToken).ConfigureAwait(false))
            {
                logger.LogError("Cannot persist Windows Update state before installation.");
                // TransitionPersistedAsync has put the previous state back, so this returns that
                // state without installing.
                return deployment.State;
            }
            var controller = createController();
            // A fresh controller and capture object per attempt, so no result from an earlier
            // attempt can leak in.
            var progress = new CaptureProgress();
            await controller.InitializeWindowsUpdatesTask(
                deployment.RequestedUpdates.ToList(),
                progress,
                deployment.Delay ?? new WindowsUpdateDelayData()).ConfigureAwait(false);

            // Holds only the last value the controller reported, or null if it reported none.
            var result = progress.Result;
            if (result is null)
            {
                deployment.LastError = "Windows Update controller did not return an installation result.";
                return await TransitionAsync(deployment, WindowsUpdateDeploymentState.Failed, cancellationToken).ConfigureAwait(false);
            }

            // The reboot check comes before Success, so a successful install that needs a restart
            // waits for it. The boot time read at the start of this call becomes the baseline the
            // next resume compares against.
            if (string.Equals(result.WuApiResult, "WaitingForReboot", StringComparison.OrdinalIgnoreCase)
                || isRebootPending())
            {
                deployment.RebootCount++;
                deployment.LastBootTimeUtc = currentBoot;
                return await TransitionAsync(deployment, WindowsUpdateDeploymentState.WaitingForReboot, cancellationToken).ConfigureAwait(false);
            }

            if (result.Success)
            {
                // Feature upgrades are not completed yet; a later resume must confirm the version
                // through verifyWindowsVersionAsync.
                if (deployment.IsFeatureUpgrade)
                {
                    return await TransitionAsync(deployment, WindowsUpdateDeploymentState.Verifying, cancellationToken).ConfigureAwait(false);
                }
                return await CompleteAsync(deployment, cancellationToken).ConfigureAwait(false);
            }

            deployment.LastError = result.WuApiResult ?? "Unknown Windows Update failure.";
            return await TransitionAsync(deployment, WindowsUpdateDeploymentState.Failed, cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "Windows Update deployment resume failed.");
            throw;
        }
        finally
        {
            operationGate.Release();
        }
    }

    /// <summary>
    /// Returns the new state if it was stored, otherwise the state before the call, so the caller
    /// sees what storage holds.
    /// </summary>
    private async Task<WindowsUpdateDeploymentState> TransitionAsync(
        PendingWindowsUpdateDeploymentData deployment,
        WindowsUpdateDeploymentState state,
        CancellationToken cancellationToken)
    {
        var previous = deployment.State;
        if (!await TransitionPersistedAsync(deployment, state, cancellationToken).ConfigureAwait(false))
        {
            return previous;
        }

        return state;
    }

    /// <summary>
    /// Sets State and UpdatedAtUtc, then persists. On failure only State is rolled back;
    /// UpdatedAtUtc keeps the new time.
    /// </summary>
    private async Task<bool> TransitionPersistedAsync(
        PendingWindowsUpdateDeploymentData deployment,
        WindowsUpdateDeploymentState state,
        CancellationToken cancellationToken)
    {
        var previous = deployment.State;
        deployment.State = state;
        deployment.UpdatedAtUtc = DateTimeOffset.UtcNow;
        if (await persistPendingAsync(deployment, cancellationToken).ConfigureAwait(false))
        {
            return true;
        }

        deployment.State = previous;
        return false;
    }

    private Task<WindowsUpdateDeploymentState> CompleteAsync(
        PendingWindowsUpdateDeploymentData deployment,
        CancellationToken cancellationToken)
    {
        return TransitionAsync(deployment, WindowsUpdateDeploymentState.Completed, cancellationToken);
    }

    /// <summary>
    /// Keeps only the most recent reported value; each Report overwrites the previous one.
    /// </summary>
    private sealed class CaptureProgress : IProgress<WindowsUpdateProgressData>
    {
        public WindowsUpdateProgressData Result { get; private set; }

        public void Report(WindowsUpdateProgressData value)
        {
            Result = value;
        }
    }
}

/// <summary>
/// Every property must be set before this is passed to the coordinator's constructor, or it throws.
/// </summary>
public sealed class WindowsUpdateResumeDependencies
{
    public ILogger<object> Logger { get; init; }
    public Func<PendingWindowsUpdateDeploymentData> ReadPending { get; init; }
    public Func<PendingWindowsUpdateDeploymentData, CancellationToken, Task<bool>> PersistPendingAsync { get; init; }
    public Func<DateTimeOffset> ReadBootTimeUtc { get; init; }
    public Func<bool> IsRebootPending { get; init; }
    public Func<string, CancellationToken, Task<bool>> VerifyWindowsVersionAsync { get; init; }
    public Func<WindowsUpdateController> CreateController { get; init; }
}
