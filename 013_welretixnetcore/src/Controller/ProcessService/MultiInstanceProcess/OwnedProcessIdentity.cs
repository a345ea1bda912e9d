/*
 * Describes processes started as a managed run and the cached state kept about them: each cache
 * entry pairs a name, optional port and desired-running flag with an optional snapshot of the run
 * and its member processes. DelegateManagedProcessStore satisfies the store interface by passing
 * each load and save, with its cancellation token, to the two delegates given at construction. The
 * launch spec and options hold launch inputs and timing limits.
 */
namespace welreTix.netcore.Controller.ProcessService.MultiInstanceProcess;

public sealed record OwnedProcessIdentity(
    int ProcessId,
    DateTime StartTimeUtc,
    string ExecutablePath);

public sealed record OwnedRunSnapshot(
    int RuntimeProcessId,
    string ProcessName,
    string LaunchToken,
    List<OwnedProcessIdentity> Members);

public sealed record ManagedProcessCacheEntry(
    string Name,
    int? Port,
    bool DesiredRunning,
    OwnedRunSnapshot? Run);

public sealed class DelegateManagedProcessStore : IManagedProcessStore
{
    private readonly Func<CancellationToken, Task<IReadOnlyList<ManagedProcessCacheEntry>>> _load;
    private readonly Func<IReadOnlyList<ManagedProcessCacheEntry>, CancellationToken, Task> _save;

    public DelegateManagedProcessStore(
        Func<CancellationToken, Task<IReadOnlyList<ManagedProcessCacheEntry>>> load,
        Func<IReadOnlyList<ManagedProcessCacheEntry>, CancellationToken, Task> save)
    {
        _load = load;
        _save = save;
    }

    public Task<IReadOnlyList<ManagedProcessCacheEntry>> LoadAsync(CancellationToken ct) => _load(ct);
    public Task SaveAsync(IReadOnlyList<ManagedProcessCacheEntry> entries, CancellationToken ct) => _save(entries, ct);
}

public sealed record ProcessLaunchSpec(
    string ExecutablePath,
    string WorkingDirectory,
    IReadOnlyCollection<string> Arguments,
    string ProcessName,
    int? Port = null);

public sealed class ManagedProcessOptions
{
    /// <summary>
    /// Defaults are 2 seconds, 15 seconds, 1 minute and 5; the init-only setters let a caller
    /// override any of them in an object initializer.
    /// </summary>
    public TimeSpan MonitorInterval { get; init; } = TimeSpan.FromSeconds(2);
    public TimeSpan CleanupTimeout { get; init; } = TimeSpan.FromSeconds(15);
    public TimeSpan RestartWindow { get; init; } = TimeSpan.FromMinutes(1);
    public int MaxRestarts { get; init; } = 5;
}
