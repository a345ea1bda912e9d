using Microsoft.Extensions.Logging.Abstractions;
using welreTix.netcore.Controller.ProcessService;
using welreTix.netcore.Controller.ProcessService.MultiInstanceProcess;

/// <summary>
/// Managed processes: 013's supervisor over the multi-instance process service, as 009 registers them.
/// </summary>
public class ProcessServiceTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("welretix-managed-").FullName;
    private readonly JsonManagedProcessStore _store;
    private readonly MultiInstanceProcessService _processes = new(NullLogger<MultiInstanceProcessService>.Instance);
    private readonly ManagedProcessSupervisor _supervisor;

    public ProcessServiceTests()
    {
        _store = new JsonManagedProcessStore(Path.Combine(_dir, "managed-processes.json"));
        _supervisor = new ManagedProcessSupervisor(_processes, _store,
            new ManagedProcessOptions { MonitorInterval = TimeSpan.FromMilliseconds(200), CleanupTimeout = TimeSpan.FromSeconds(10) },
            NullLogger<ManagedProcessSupervisor>.Instance);
    }

    public void Dispose()
    {
        _supervisor.StopAsync(CancellationToken.None).GetAwaiter().GetResult();
        Directory.Delete(_dir, true);
    }

    private ProcessLaunchSpec Shell(string script, int? port = null) =>
        new("/bin/sh", _dir, new[] { "-c", script }, "sh", port);

    [Fact]
    public async Task Supervisor_StartsAProcess_RestartsItWhenItEnds_AndStopsItOnShutdown()
    {
        await _supervisor.StartAsync(CancellationToken.None);

        ProcessOperationResult started = await _supervisor.EnsureRunningAsync("short", Shell("sleep 1"), false, CancellationToken.None);
        Assert.True(started.IsSuccess);
        Assert.True(await _supervisor.IsRunningAsync("short", CancellationToken.None));
        int firstPid = started.ProcessId.Value;

        // The process ends after a second; the supervisor confirms it is gone and starts it again.
        int restartedPid = 0;
        for (var until = DateTime.UtcNow.AddSeconds(30); restartedPid == 0 && DateTime.UtcNow < until; await Task.Delay(200))
        {
            var run = (await _store.LoadAsync(CancellationToken.None)).Single().Run;
            if (run != null && run.RuntimeProcessId != firstPid)
            {
                restartedPid = run.RuntimeProcessId;
            }
        }
        Assert.NotEqual(0, restartedPid);

        ProcessOperationResult ensured = await _supervisor.EnsureRunningAsync("long", Shell("sleep 60"), false, CancellationToken.None);
        await _supervisor.StopAsync(CancellationToken.None);

        Assert.False(await _processes.IsRunningAsync(ensured.ProcessId.Value));
        Assert.All(await _store.LoadAsync(CancellationToken.None), x => Assert.False(x.DesiredRunning));
    }

    [Fact]
    public async Task Supervisor_RefusesABadPort_AndAPortAnotherProfileHolds()
    {
        Assert.Equal(ProcessOperationCode.InvalidPort,
            (await _supervisor.EnsureRunningAsync("zero", Shell("sleep 60", 0), false, CancellationToken.None)).Code);

        Assert.True((await _supervisor.EnsureRunningAsync("first", Shell("sleep 60", 8080), false, CancellationToken.None)).IsSuccess);
        Assert.Equal(ProcessOperationCode.AlreadyRunning,
            (await _supervisor.EnsureRunningAsync("second", Shell("sleep 60", 8080), false, CancellationToken.None)).Code);

        Assert.True((await _supervisor.StopAllManagedAsync(CancellationToken.None)).IsSuccess);
    }
}
