/*
 * Keeps a set of named child processes running as a hosted background service, with one Slot per
 * name holding the persisted cache entry, the launch spec, a fault flag, a per-slot gate and
 * recent restart times. Initialize runs once and rebuilds the slots from the store, keeping a
 * recorded run only if the process service can restore it. The public methods start, replace, stop
 * and query instances, and every state change is written back through Save. ExecuteAsync checks
 * all slots on each interval, restarts dead processes up to a windowed limit, and stops everything
 * on shutdown. Gates are always taken in the order configuration, slot, cache.
 */
using welreTix.netcore.Controller.ProcessService.MultiInstanceProcess;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;

namespace welreTix.netcore.Controller.ProcessService;

/// <summary>
/// The supervisor owns the slot table and the store writes. Each public entry point except
/// RestartAsync calls Initialize first, so the cache is loaded before any slot can be created or
/// read.
/// </summary>
public sealed class ManagedProcessSupervisor : BackgroundService
{
    /// <summary>
    /// Per-name mutable state. Entry, Spec, Faulted and Restarts are only changed while Gate is
    /// held; Save is the one reader that reads Entry without holding it.
    /// </summary>
    private sealed class Slot
    {
        /// <summary>
        /// Replaced as a whole through record `with` copies, never mutated in place, so Save can
        /// read a consistent value with Volatile.Read.
        /// </summary>
        public ManagedProcessCacheEntry Entry;
        /// <summary>
        /// Null for every slot loaded from the cache and set only by EnsureRunningAsync. Check
        /// skips a slot with no spec, so a restored process is neither monitored nor restarted
        /// until a caller supplies its spec again.
        /// </summary>
        public ProcessLaunchSpec? Spec;
        /// <summary>
        /// When true, Check does nothing for the slot. Launch sets it before starting and clears it
        /// only after a successful start, and reaching the restart limit also sets it. Only
        /// EnsureRunningAsync and StopInstanceAsync clear it.
        /// </summary>
        public bool Faulted;
        /// <summary>
        /// A count of one makes this a per-slot mutex, so a start, stop or check on one name waits
        /// for any other operation on that name.
        /// </summary>
        public readonly SemaphoreSlim Gate = new(1, 1);
        /// <summary>
        /// Times of automatic restarts, oldest first. Check drops the ones older than RestartWindow
        /// before comparing the count with MaxRestarts.
        /// </summary>
        public readonly Queue<DateTimeOffset> Restarts = new();

        public Slot(ManagedProcessCacheEntry entry) => Entry = entry;
    }

    /// <summary>
    /// Names are compared ordinally, so "api" and "API" are two separate profiles.
    /// </summary>
    private readonly ConcurrentDictionary<string, Slot> _slots = new(StringComparer.Ordinal);
    private readonly ITrackedProcessService _processes;
    private readonly IManagedProcessStore _store;
    private readonly ManagedProcessOptions _options;
    private readonly ILogger<ManagedProcessSupervisor> _logger;
    private readonly IManagedProcessMaintenance? _maintenance;
    /// <summary>
    /// Serializes Initialize so that concurrent first callers load the store only once.
    /// </summary>
    private readonly SemaphoreSlim _initialization = new(1, 1);
    /// <summary>
    /// Serializes store writes, so two snapshots can never be written at the same time.
    /// </summary>
    private readonly SemaphoreSlim _cacheGate = new(1, 1);
    /// <summary>
    /// Held by EnsureRunningAsync and StopAllManagedAsync. This keeps the cross-slot port check and
    /// slot creation atomic, and keeps new starts out while a full stop is running.
    /// </summary>
    private readonly SemaphoreSlim _configurationGate = new(1, 1);
    /// <summary>
    /// Set before a save waits and cleared only after SaveAsync succeeds. A failed or cancelled
    /// save therefore leaves it true, and the monitor loop retries the write on its next pass.
    /// </summary>
    private volatile bool _savePending;
    private bool _initialized;
    /// <summary>
    /// Once set, it makes every later Initialize call throw without retrying, so a bad cache blocks
    /// all operations until the process restarts.
    /// </summary>
    private Exception? _initializationError;
    /// <summary>
    /// An int so that Interlocked can set it. It becomes 1 when ExecuteAsync ends, after which
    /// EnsureRunningAsync refuses and Check returns early.
    /// </summary>
    private int _stopping;

    public ManagedProcessSupervisor(
        ITrackedProcessService processes,
        IManagedProcessStore store,
        ManagedProcessOptions options,
        ILogger<ManagedProcessSupervisor> logger,
        IManagedProcessMaintenance? maintenance = null)
    {
        // All three intervals must be positive and MaxRestarts at least 1, otherwise construction
        // fails. Only logger is checked for null.
        if (options.MonitorInterval <= TimeSpan.Zero
            || options.CleanupTimeout <= TimeSpan.Zero
            || options.RestartWindow <= TimeSpan.Zero
            || options.MaxRestarts < 1)
            throw new ArgumentOutOfRangeException(nameof(options));
        _processes = processes;
        _store = store;
        _options = options;
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _maintenance = maintenance;
    }

    /// <summary>
    /// Idempotent, one-time load of the persisted entries into _slots. It must complete before any
    /// slot is read or created.
    /// </summary>
    private async Task Initialize(CancellationToken ct)
    {
        await _initialization.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (_initialized) return;
            if (_initializationError is not null)
                throw new InvalidOperationException(
                        "Process cache initialization previously failed; restart after correcting the cache.",
                        _initializationError);
            try
            {
                _logger.LogInformation("Prozessverwaltung initialisieren und Identitäten aus Cache prüfen");
                IReadOnlyList<ManagedProcessCacheEntry> cached = await _store.LoadAsync(ct).ConfigureAwait(false);
                // Rejects the whole cache if names repeat or are blank. For example, names "a",
                // "a", "b" give 2 distinct out of 3 entries and fail.
                if (cached.Select(x => x.Name).Distinct(StringComparer.Ordinal).Count() != cached.Count
                    || cached.Any(x => string.IsNullOrWhiteSpace(x.Name)))
                    throw new InvalidOperationException("Invalid or duplicate cache profile names.");
                foreach (ManagedProcessCacheEntry entry in cached)
                {
                    // RestoreAsync is only asked when a run was recorded. An entry whose run
                    // cannot be restored keeps its name, port and DesiredRunning, but loses its
                    // Run.
                    ManagedProcessCacheEntry restored = entry.Run is not null
                                                        && await _processes.RestoreAsync(entry.Run, ct)
                                                            .ConfigureAwait(false)
                        ? entry
                        : entry with { Run = null };
                    // The indexer is used instead of adding, but the duplicate check above already
                    // guarantees each name arrives only once.
                    _slots[entry.Name] = new Slot(restored);
                }
                _initialized = true;
                _logger.LogInformation("Prozessverwaltung initialisiert. ProfileCount={ProfileCount}", _slots.Count);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Cancellation is not stored as _initializationError, so a later call with a live
                // token tries the load again.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure becomes sticky (see the check above) before it is rethrown to
                // this caller.
                _initializationError = ex;
                _logger.LogError(
                        "Initialisierung des Prozess-Caches fehlgeschlagen. Fehlertyp={ErrorType}",
                        ex.GetType().Name);
                throw;
            }
        }
        finally
        {
            _initialization.Release();
        }
    }

    /// <summary>
    /// Starts the named profile, reuses a matching live run, or replaces it when replaceExisting is
    /// true. The result says which path was taken, and every path that changes state persists
    /// before returning.
    /// </summary>
    public async Task<ProcessOperationResult> EnsureRunningAsync(string name, ProcessLaunchSpec spec,
                                                                 bool replaceExisting, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        using IDisposable? scope = _logger.BeginScope("Instanz={Instance} Port={Port}", name, spec.Port);
        _logger.LogInformation("Instanzstart angefordert. Instance={Instance}, Port={Port}, ReplaceExisting={ReplaceExisting}", name, spec.Port, replaceExisting);
        // A null port passes this pattern and is accepted. It also skips the conflict check below.
        if (spec.Port is < 1 or > 65535)
            return ProcessOperationResult.Failure(ProcessOperationCode.InvalidPort, "Invalid TCP port.");

        await Initialize(cancellationToken).ConfigureAwait(false);
        await _configurationGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Read under the configuration gate. Once shutdown cleanup has taken this gate with
            // the flag set, no new start can slip in.
            if (Volatile.Read(ref _stopping) != 0)
            {
                return ProcessOperationResult.Failure(ProcessOperationCode.NotRunning, "The supervisor is stopping.");
            }
            // Copies the arguments into a fresh array, so that changes to the caller's collection
            // cannot alter the stored spec that SameSpec compares.
            spec = spec with { Arguments = spec.Arguments.ToArray() };

            // Another profile owns the port if it has the same port and either wants to run or
            // still has a recorded run. A stopped, undesired profile does not block the port.
            if (spec.Port is not null && _slots.Values.Any(x => x.Entry.Name != name && x.Entry.Port == spec.Port
                                                             && (x.Entry.DesiredRunning || x.Entry.Run is not null)))
            {
                _logger.LogWarning("Portkonflikt. Instance={Instance}, Port={Port}", name, spec.Port);
                return ProcessOperationResult.Failure(ProcessOperationCode.AlreadyRunning,
                    "This port belongs to another managed profile.");
            }

            // A new slot starts not desired and with no run. It is created only after the port
            // check, while the configuration gate is held.
            Slot slot = _slots.GetOrAdd(name, key => new Slot(new ManagedProcessCacheEntry(key, spec.Port, false, null)));
            await slot.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                ManagedProcessCacheEntry old = slot.Entry;
                if (old.Run is not null)
                {
                    bool alive = await _processes.IsRunningAsync(old.Run.RuntimeProcessId, cancellationToken).ConfigureAwait(false);
                    // && binds tighter than ||. With a known spec, all fields are compared. With
                    // no spec (a restored slot), a match needs the same port and a member with the
                    // root process id whose executable's full path matches, ignoring case on
                    // Windows. Arguments and working directory are not compared in that case.
                    bool sameSpec = slot.Spec is not null && SameSpec(slot.Spec, spec) || slot.Spec is null && old.Port == spec.Port
                                    && old.Run.Members.Any(x => x.ProcessId == old.Run.RuntimeProcessId
                                                                && string.Equals(Path.GetFullPath(x.ExecutablePath), Path.GetFullPath(spec.ExecutablePath),
                                                                    OperatingSystem.IsWindows()
                                                                        ? StringComparison.OrdinalIgnoreCase
                                                                        : StringComparison.Ordinal));
                    // A live, matching run is adopted rather than restarted. A live run with
                    // different parameters is refused unless replaceExisting was given.
                    if (alive && !replaceExisting)
                    {
                        if (!sameSpec)
                            return ProcessOperationResult.Failure(ProcessOperationCode.AlreadyRunning,
                                "The profile is running with different parameters. Use RestartAsync.");
                        // Nach Neustart ist die Spec nicht gecacht; Identität und Start-Parameter sind bereits übereinstimmend.
                        // Runtime-Spec und aktualisierte Zieldefinition vor dem Überwachungsintervall synchronisieren.
                        slot.Spec = spec;
                        slot.Faulted = false;
                        slot.Entry = old with { DesiredRunning = true };
                        await Save(cancellationToken).ConfigureAwait(false);
                        _logger.LogInformation("Laufende Instanz weiterverwenden. Instance={Instance}, Pid={ProcessId}", name, old.Run.RuntimeProcessId);
                        return ProcessOperationResult.Success("The owned instance is already running.", old.Run.RuntimeProcessId);
                    }
                    // Cache-Aufzeichnung bleibt besitzbezogen, bis der Kindbaum nachweislich beendet ist.
                    slot.Entry = old with { DesiredRunning = false };
                    await Save(cancellationToken).ConfigureAwait(false);
                    // A dead recorded run also goes through StopRun, which is the only place Run
                    // is cleared. If the stop fails, the failure is returned with DesiredRunning
                    // false and the old Run still recorded.
                    ProcessOperationResult stop = await StopRun(slot, cancellationToken).ConfigureAwait(false);
                    if (!stop.IsSuccess) return stop;
                }

                // A fresh start resets the fault flag and the restart history, so earlier
                // automatic restarts do not count against the new spec.
                slot.Spec = spec;
                slot.Faulted = false;
                slot.Restarts.Clear();
                slot.Entry = slot.Entry with { Port = spec.Port, DesiredRunning = true };
                await Save(cancellationToken).ConfigureAwait(false);
                // DesiredRunning is persisted before launching, so the saved cache already wants
                // the profile even if Launch throws.
                return await Launch(slot, cancellationToken).ConfigureAwait(false);
            }
            finally { slot.Gate.Release(); }
        }
        finally { _configurationGate.Release(); }
    }

    /// <summary>
    /// Always replaces. Even with an identical spec, a live run is stopped and launched again.
    /// </summary>
    public Task<ProcessOperationResult> RestartAsync(string name, ProcessLaunchSpec newSpec, CancellationToken cancellationToken) =>
        EnsureRunningAsync(name, newSpec, true, cancellationToken);

    /// <summary>
    /// Exact field comparison, with paths compared by ordinal ==. Arguments must match element by
    /// element in the same order.
    /// </summary>
    private static bool SameSpec(ProcessLaunchSpec a, ProcessLaunchSpec b) =>
        a.ExecutablePath == b.ExecutablePath && a.WorkingDirectory == b.WorkingDirectory
        && a.ProcessName == b.ProcessName && a.Port == b.Port && a.Arguments.SequenceEqual(b.Arguments);

    /// <summary>
    /// Precondition: the caller holds slot.Gate and slot.Spec is set. On success the ownership
    /// snapshot is recorded as Run; on failure the result is returned with Faulted left true.
    /// </summary>
    private async Task<ProcessOperationResult> Launch(Slot slot, CancellationToken ct)
    {
        ProcessLaunchSpec spec = slot.Spec ?? throw new InvalidOperationException("No launch configuration supplied.");
        // Set before starting, so a failed start or an exception leaves the slot faulted and Check
        // will not auto-restart it in a loop.
        slot.Faulted = true;
        _logger.LogInformation("Prozess für Instanz starten. Instance={Instance}, Port={Port}", slot.Entry.Name, spec.Port);
        ProcessOperationResult result = await _processes.StartAsync(spec.ExecutablePath, spec.WorkingDirectory,
            spec.Arguments, spec.ProcessName, ct).ConfigureAwait(false);
        if (result.IsSuccess && result.ProcessId is not null)
        {
            using CancellationTokenSource capture = new(_options.CleanupTimeout);
            // The snapshot uses its own CleanupTimeout token instead of ct, so a cancelled caller
            // still has the new process recorded.
            OwnedRunSnapshot? run = await _processes.ExportAsync(result.ProcessId.Value, capture.Token).ConfigureAwait(false);
            // Throwing here skips the Save below and leaves Faulted true.
            if (run is null) throw new InvalidOperationException("Started process has no ownership snapshot.");
            slot.Entry = slot.Entry with { Run = run };
            slot.Faulted = false;
            _logger.LogInformation("Instanz gestartet. Instance={Instance}, Port={Port}, Pid={ProcessId}", slot.Entry.Name, spec.Port, result.ProcessId.Value);
        }
        else
        {
            _logger.LogError("Instanzstart fehlgeschlagen; automatischer Wiederanlauf gesperrt. Instance={Instance}, Code={Code}", slot.Entry.Name, result.Code);
        }
        // Persists both outcomes: the new Run on success, or the unchanged entry after a failure.
        await Save(ct).ConfigureAwait(false);
        return result;
    }

    /// <summary>
    /// Does not take the configuration gate, so it can be called from StopAllManagedAsync while
    /// that gate is held. An unknown name counts as already stopped.
    /// </summary>
    public async Task<ProcessOperationResult> StopInstanceAsync(string name, CancellationToken cancellationToken)
    {
        await Initialize(cancellationToken).ConfigureAwait(false);
        _logger.LogInformation("Instanzstopp angefordert. Instance={Instance}", name);
        if (!_slots.TryGetValue(name, out Slot? slot)) return ProcessOperationResult.Success("The instance is already stopped.");
        await slot.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            slot.Entry = slot.Entry with { DesiredRunning = false };
            slot.Faulted = false;
            // Ein Save-Fehler darf das Runtime-Stoppen nicht überspringen — der Slot ist bereits auf "soll nicht
            // laufen" gesetzt; gestoppt wird also zuerst (fail-closed), der Save-Fehler danach gemeldet.
            Exception? saveError = null;
            try { await Save(cancellationToken).ConfigureAwait(false); }
            catch (Exception ex) { saveError = ex; }
            ProcessOperationResult stopResult = await StopRun(slot, cancellationToken).ConfigureAwait(false);
            // Any save exception is caught, including cancellation, and is rethrown wrapped only
            // after the stop attempt has run.
            if (saveError is not null)
                throw new InvalidOperationException("Stop state could not be persisted.", saveError);
            return stopResult;
        }
        finally { slot.Gate.Release(); }
    }

    /// <summary>
    /// Precondition: the caller holds slot.Gate. It stops the root process of the recorded run and
    /// clears Run only if the stop succeeded.
    /// </summary>
    private async Task<ProcessOperationResult> StopRun(Slot slot, CancellationToken ct)
    {
        OwnedRunSnapshot? run = slot.Entry.Run;
        // With no recorded run, nothing is stopped, but the result is still a success.
        if (run is null) return ProcessOperationResult.Success("The instance is already stopped.");
        ProcessOperationResult result = await _processes.StopAsync(run.RuntimeProcessId, ct).ConfigureAwait(false);
        // On failure Run stays recorded, so a later stop or check can try again with the same
        // process id.
        if (result.IsSuccess)
        {
            slot.Entry = slot.Entry with { Run = null };
            _logger.LogInformation("Instanz beendet. Instance={Instance}, PreviousPid={ProcessId}", slot.Entry.Name, run.RuntimeProcessId);
            await Save(ct).ConfigureAwait(false);
        }
        return result;
    }

    /// <summary>
    /// Unknown names and slots without a run give false. Otherwise the process service is asked
    /// once, without the rechecks that Check uses.
    /// </summary>
    public async Task<bool> IsRunningAsync(string name, CancellationToken cancellationToken)
    {
        await Initialize(cancellationToken).ConfigureAwait(false);
        if (!_slots.TryGetValue(name, out Slot? slot)) return false;
        await slot.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        // The gate keeps Run from being cleared or replaced between the null test and the query.
        try { return slot.Entry.Run is not null && await _processes.IsRunningAsync(slot.Entry.Run.RuntimeProcessId, cancellationToken).ConfigureAwait(false); }
        finally { slot.Gate.Release(); }
    }

    /// <summary>
    /// Stops every profile and reports failure if any single stop failed or threw. Cancellation is
    /// rethrown instead of being counted.
    /// </summary>
    public async Task<ProcessOperationResult> StopAllManagedAsync(CancellationToken cancellationToken)
    {
        await Initialize(cancellationToken).ConfigureAwait(false);
        await _configurationGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            _logger.LogInformation("Alle verwalteten Instanzen stoppen. ProfileCount={ProfileCount}", _slots.Count);
            bool failed = false;
            // The first pass marks every slot as not desired before anything is stopped. A Check
            // running meanwhile will not relaunch a profile that is about to be stopped. Each stop
            // below persists the change.
            foreach (Slot slot in _slots.Values)
            {
                await slot.Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
                try { slot.Entry = slot.Entry with { DesiredRunning = false }; }
                finally { slot.Gate.Release(); }
            }
            // New names cannot be added here, because every slot is created under the
            // configuration gate that is held.
            foreach (string name in _slots.Keys)
            {
                try { if (!(await StopInstanceAsync(name, cancellationToken).ConfigureAwait(false)).IsSuccess) failed = true; }
                catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { throw; }
                catch (Exception ex)
                {
                    failed = true;
                    // Der Profilname identifiziert nur den internen Ziel-Port-Eintrag; Host, CLI und Token dürfen hier
                    // nicht ausgegeben werden.
                    _logger.LogError("Instanzstopp fehlgeschlagen. Instance={Profile}, Fehlertyp={ErrorType}", name, ex.GetType().Name);
                }
            }
            return failed
                ? ProcessOperationResult.Failure(ProcessOperationCode.ProcessStopFailed,
                    "Some instances could not be stopped.")
                : ProcessOperationResult.Success("All managed instances were stopped.");
        }
        finally { _configurationGate.Release(); }
    }

    /// <summary>
    /// Writes a snapshot of all slots, sorted by name, replacing the stored set. It is called while
    /// holding one slot's gate and reads the other slots' entries without theirs.
    /// </summary>
    private async Task Save(CancellationToken ct)
    {
        // Set before waiting for the gate, so a change that is queued behind another save is still
        // marked as pending if its own write fails.
        _savePending = true;
        await _cacheGate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Volatile.Read is needed because other slots' entries can be replaced concurrently by
            // holders of their gates.
            ManagedProcessCacheEntry[] entries = _slots.Values.Select(static x => Volatile.Read(in x.Entry)).OrderBy(static x => x.Name).ToArray();
            await _store.SaveAsync(entries, ct).ConfigureAwait(false);
            _savePending = false;
            _logger.LogDebug("Prozess-Cachestand gespeichert. ProfileCount={ProfileCount}", entries.Length);
        }
        finally { _cacheGate.Release(); }
    }

    /// <summary>
    /// Confirms that a process is really gone before a restart. It probes once, then up to five
    /// more times one second apart, and returns true on the first positive probe. For example, a
    /// process that reappears on the third recheck returns true after about three seconds. A
    /// process that stays down returns false after about five seconds, with the slot gate held
    /// throughout.
    /// </summary>
    private async Task<bool> IsRunningWithRechecksAsync(string instanceName, int processId, CancellationToken cancellationToken)
    {
        if (await _processes.IsRunningAsync(processId, cancellationToken).ConfigureAwait(false)) return true;
        _logger.LogWarning("Prozess vorübergehend nicht aktiv; fünf Kontrollprüfungen vor automatischem Neustart. Instance={Instance}, Pid={ProcessId}",
            instanceName, processId);
        for (int attempt = 1; attempt <= 5; attempt++)
        {
            await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken).ConfigureAwait(false);
            bool startupActive = await _processes.IsRunningAsync(processId, cancellationToken).ConfigureAwait(false);
            _logger.LogDebug("Kontrollprüfung. Instance={Instance}, Pid={ProcessId}, Attempt={Attempt}, Running={Running}",
                instanceName, processId, attempt, startupActive);
            if (startupActive)
            {
                _logger.LogInformation("Registrierte Prozessidentität wieder aktiv; kein Neustart. Instance={Instance}, Pid={ProcessId}, Attempt={Attempt}",
                    instanceName, processId, attempt);
                return true;
            }
        }
        _logger.LogWarning("Prozess nach fünf Kontrollprüfungen weiterhin nicht aktiv. Instance={Instance}, Pid={ProcessId}",
            instanceName, processId);
        return false;
    }

    /// <summary>
    /// One monitoring pass for one slot under its gate. It runs maintenance, confirms the recorded
    /// process is alive and refreshes its snapshot, or else clears the dead run and relaunches
    /// within the restart limit.
    /// </summary>
    private async Task Check(Slot slot, CancellationToken ct)
    {
        await slot.Gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            using IDisposable? checkScope = _logger.BeginScope("Instanz={Instance} Port={Port}", slot.Entry.Name, slot.Entry.Port);
            // Undesired, spec-less, faulted or shutting-down slots are left alone. This includes
            // every slot restored from the cache until EnsureRunningAsync runs for it.
            if (!slot.Entry.DesiredRunning || slot.Spec is null || slot.Faulted || Volatile.Read(ref _stopping) != 0) return;
            // Maintenance failures are only logged and never block the liveness check, but
            // cancellation still ends the pass.
            if (_maintenance is not null)
            {
                try
                {
                    await _maintenance.CheckAsync(slot.Entry.Name, slot.Entry.Port, ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    _logger.LogWarning("Instanzwartung fehlgeschlagen. Instance={Profile}, Fehlertyp={ErrorType}", slot.Entry.Name, ex.GetType().Name);
                }
            }
            if (slot.Entry.Run is not null)
            {
                int pid = slot.Entry.Run.RuntimeProcessId;
                if (await IsRunningWithRechecksAsync(slot.Entry.Name, pid, ct).ConfigureAwait(false))
                {
                    _logger.LogDebug("Instanz aktiv. Instance={Instance}, Port={Port}, Pid={ProcessId}", slot.Entry.Name, slot.Entry.Port, pid);
                    // The member list of a live run can change. A new snapshot is stored and saved
                    // only when its members differ in content or order, and a null export keeps
                    // the old one.
                    OwnedRunSnapshot? current = await _processes.ExportAsync(pid, ct).ConfigureAwait(false);
                    if (current is not null && !current.Members.SequenceEqual(slot.Entry.Run.Members))
                    {
                        slot.Entry = slot.Entry with { Run = current };
                        await Save(ct).ConfigureAwait(false);
                    }
                    _logger.LogDebug("LWW-DIAG: Instance={Instance}, DesiredRunning={DesiredRunning}, HasSpec={HasSpec}, Faulted={Faulted}, Pid={ProcessId}",
                        slot.Entry.Name, slot.Entry.DesiredRunning, slot.Spec is not null, slot.Faulted, slot.Entry.Run?.RuntimeProcessId);
                    return;
                }
                _logger.LogWarning("Laufzeitprozess nicht mehr aktiv. Instance={Instance}, PreviousPid={ProcessId}", slot.Entry.Name, pid);
                // If the dead run cannot be cleared, no restart is attempted, so two runs are
                // never recorded for the slot.
                if (!(await StopRun(slot, ct).ConfigureAwait(false)).IsSuccess) return;
            }
            DateTimeOffset now = DateTimeOffset.UtcNow;
            while (slot.Restarts.Count > 0 && now - slot.Restarts.Peek() > _options.RestartWindow) slot.Restarts.Dequeue();
            // Example: MaxRestarts 3 and RestartWindow 10 minutes, with restarts at minutes 0 and
            // 4. A check at minute 12 drops minute 0 (12 > 10) and leaves 1, so a restart is
            // allowed. Three restarts inside the window fault the slot until a caller resets it.
            if (slot.Restarts.Count >= _options.MaxRestarts)
            {
                slot.Faulted = true;
                _logger.LogError("Neustartgrenze erreicht; automatische Starts gesperrt. Instance={Profile}, Code={Code}", slot.Entry.Name, ProcessOperationCode.RestartLimitExceeded);
                _logger.LogWarning("LWW-DIAG: Instance={Instance}, DesiredRunning={DesiredRunning}, HasSpec={HasSpec}, Faulted={Faulted}, Pid={ProcessId}",
                    slot.Entry.Name, slot.Entry.DesiredRunning, slot.Spec is not null, slot.Faulted, slot.Entry.Run?.RuntimeProcessId);
                return;
            }
            // The attempt is counted before launching, so failed launches also use up the restart
            // budget.
            slot.Restarts.Enqueue(now);
            _logger.LogWarning("Automatischer Neustart. Instance={Instance}, Attempt={Attempt}, MaxRestarts={MaxRestarts}", slot.Entry.Name, slot.Restarts.Count, _options.MaxRestarts);
            // A failed launch leaves Faulted true, so later passes skip the slot instead of
            // retrying every interval.
            ProcessOperationResult launchResult = await Launch(slot, ct).ConfigureAwait(false);
            if (!launchResult.IsSuccess)
                _logger.LogError("Automatischer Neustart fehlgeschlagen. Instance={Profile}, Code={Code}", slot.Entry.Name, launchResult.Code);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception ex) { _logger.LogError("Instanzüberwachung fehlgeschlagen. Instance={Profile}, Fehlertyp={ErrorType}", slot.Entry.Name, ex.GetType().Name); }
        finally { slot.Gate.Release(); }
    }

    /// <summary>
    /// Hosted-service loop. It initializes, then repeats checks and pending saves every
    /// MonitorInterval until the host stops, and always runs a full stop on the way out.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogWarning("LWW-DIAG: Supervisor ExecuteAsync wurde gestartet");
        try
        {
            _logger.LogInformation("Prozessüberwachung gestartet. IntervalSeconds={IntervalSeconds}", _options.MonitorInterval.TotalSeconds);
            // A non-cancellation failure here escapes ExecuteAsync. The cleanup in finally then
            // fails on the sticky initialization error, and that failure is only logged.
            await Initialize(stoppingToken).ConfigureAwait(false);
            while (!stoppingToken.IsCancellationRequested)
            {
                // Slots are checked concurrently, each under its own gate. Check swallows its own
                // errors, so one bad slot does not end the loop.
                await Task.WhenAll(_slots.Values.Select(x => Check(x, stoppingToken))).ConfigureAwait(false);
                // Retries a store write left pending by an earlier failed save. A failure here is
                // logged and tried again on the next pass.
                if (_savePending)
                {
                    try { await Save(stoppingToken).ConfigureAwait(false); }
                    catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested) { throw; }
                    catch (Exception ex) { _logger.LogError("Prozess-Cache konnte nicht gespeichert werden. Fehlertyp={ErrorType}", ex.GetType().Name); }
                }
                // The interval is counted after the checks finish, and a check with rechecks can
                // add about five seconds to a pass.
                await Task.Delay(_options.MonitorInterval, stoppingToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested) { return; }
        finally
        {
            // Set before cleanup waits for the configuration gate, so any start that gets the gate
            // afterwards refuses and every check returns early.
            Interlocked.Exchange(ref _stopping, 1);
            _logger.LogInformation("Prozessüberwachung endet; verwaltete Instanzen werden bereinigt");
            using CancellationTokenSource cleanup = new(_options.CleanupTimeout);
            // stoppingToken is already cancelled at this point, so cleanup runs under its own
            // CleanupTimeout token. Its result or failure is only logged.
            try { ProcessOperationResult cleanupResult = await StopAllManagedAsync(cleanup.Token).ConfigureAwait(false); _logger.LogInformation("Host-Bereinigung abgeschlossen. Code={Code}", cleanupResult.Code); }
            catch (Exception ex) { _logger.LogError("Host-Bereinigung fehlgeschlagen. Fehlertyp={ErrorType}", ex.GetType().Name); }
        }
    }
}
