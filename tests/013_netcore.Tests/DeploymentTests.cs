using System.Diagnostics;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using welreTix.netcore;
using welreTix.netcore.Controller;
using welreTix.netcore.Data;
using welreTix.netcore.Data.Enums;
using welreTix.netcore.Instance.Hubs.DataConnectors;
using welreTix.netcore.Interfaces;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.WebAPI;
using welreTix.Tests;

/// <summary>
/// Deployments the backend stand-in hands out, through 013's deployment controllers, and the state
/// they report back to it.
/// </summary>
[Collection("backend")]
public class DeploymentTests : IDisposable
{
    private readonly BackendFixture _backend;
    private readonly string _dir = Directory.CreateTempSubdirectory("deploy-").FullName;

    public DeploymentTests(BackendFixture backend)
    {
        _backend = backend;
        GlobalData.CurrentEnviroment = EnviromentState.Test;
        GlobalData.DeviceId = Guid.NewGuid();
        GlobalData.logger = NullLogger<object>.Instance;
        GlobalData.PATH_AGENT_DEPLOYMENTS = _dir;
        GlobalData.PATH_AGENT_LOCALDEPLOYMENTMAPPING = Path.Combine(_dir, "LocalTimedDeploymentMapping.xml");
        HardwareRestClient.CurrentToken = null;
        GlobalData.hardwareRestClient = new HardwareRestClient(NullLogger<object>.Instance);
        GlobalData.welretixRestClient = new welretixRestClient(NullLogger<object>.Instance);
        GlobalData.Connection ??= new ConnectionsMediator(NullLogger<ConnectionsMediator>.Instance, CancellationToken.None, 80);
        GlobalData.GatewaySocket = null;
    }

    public void Dispose() => Directory.Delete(_dir, true);

    private static string Unescaped(BackendRequest request) => request.Body.Replace("\\\"", "\"");

    private sealed class NoGateway : IGatewayHelper
    {
        public void Start(CancellationToken cancellationToken) { }
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public void RequestImmediateGatewayCycle() { }
        public void FetchTerminalConfig() { }
    }

    /// <summary>
    /// A package deployment the backend assigns: the agent takes it as its current deployment,
    /// reports it running, fetches the package from the place the mapping names, starts it (a
    /// shell script here) and reports it deployed; a Windows Update mapping listed before it is
    /// passed over.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task AssignedPackageDeployment_IsFetched_Run_AndReportedDeployed(bool behindAWindowsUpdateMapping)
    {
        var mark = _backend.Mark();
        var marker = Path.Combine(_dir, "installed.txt");
        _backend.HandBytes("files/install.sh", System.Text.Encoding.UTF8.GetBytes("echo installed > \"$(dirname \"$0\")/installed.txt\"\n"));
        var mapping = new DeploymentMappingDto
        {
            MappingID = Guid.NewGuid(),
            DeviceID = GlobalData.DeviceId,
            Status = DeploymentMappingDto.DeploymentMappingStatusEnum.RdpInstall,
            DeploymentConfig = "RdpInstall@install.sh",
            Additional = BackendFixture.Url + "files/",
            Content = new List<DeploymentDataSettingParameterDto> { new DeploymentDataSettingParameterDto { Name = "FileName", Value = "install.sh" } },
            DeploymentTicketId = Guid.NewGuid()
        };
        var windowsUpdate = new DeploymentMappingDto { MappingID = Guid.NewGuid(), DeviceID = GlobalData.DeviceId, Status = DeploymentMappingDto.DeploymentMappingStatusEnum.WindowsUpdateCheck };
        _backend.Hand("api/device/GetDeploymentMappings", behindAWindowsUpdateMapping ? new[] { windowsUpdate, mapping } : new[] { mapping });
        var controller = new DeploymentController(NullLogger<object>.Instance, null, null, null, null, null, new NoGateway()) { CheckDeploymentCounter = 100 };

        await controller.CheckForDeployments();

        for (var i = 0; i < 100 && !File.Exists(marker); i++)
            await Task.Delay(100);
        Assert.Equal("installed", File.ReadAllText(marker).Trim());
        var updates = _backend.Received("api/device/UpdateDeploymentMapping", mark).Select(Unescaped).ToList();
        Assert.All(updates, x => Assert.Contains(mapping.MappingID.ToString(), x));
        Assert.Contains($"\"Status\":{(int)DeploymentMappingDto.DeploymentMappingStatusEnum.Running}", updates.First());
        Assert.Contains("\"IsDeployed\":true", updates.Last());
        _backend.Drop("api/device/GetDeploymentMappings");
    }

    /// <summary>A shell-script package mapping (its file in the mapping's package data) with a ticket.</summary>
    private static DeploymentMappingDto ShellScriptMapping(string file, DeploymentMappingDto.DeploymentMappingStatusEnum? status = null) => new DeploymentMappingDto
    {
        MappingID = Guid.NewGuid(),
        DeviceID = GlobalData.DeviceId,
        Status = status,
        DeploymentConfig = "ShellScript@" + file,
        DeploymentTicketId = Guid.NewGuid(),
        MappingData = new DeploymentMappingDto { Content = new List<DeploymentDataSettingParameterDto> { new DeploymentDataSettingParameterDto { Name = "FileName", Value = file } } }
    };

    private static DeploymentController NewController() => new DeploymentController(NullLogger<object>.Instance, null, null, null, null, null, new NoGateway());

    /// <summary>
    /// Deployment passes until one took the mapping (reported it running), then waits for its outcome
    /// (the ticket state); returns the last report of the mapping.
    /// </summary>
    private async Task<string> PassUntilReported(DeploymentController controller, DeploymentMappingDto mapping, long mark)
    {
        for (var i = 0; i < 150 && _backend.Received("api/Ticket/chanceTicketState", mark).Count == 0; i++)
        {
            if (_backend.Received("api/device/UpdateDeploymentMapping", mark).Count == 0)
                await controller.CheckForDeployments();
            await Task.Delay(200);
        }
        await Task.Delay(500);
        var update = Unescaped(_backend.Received("api/device/UpdateDeploymentMapping", mark).Last());
        Assert.Contains(mapping.MappingID.ToString(), update);
        return update;
    }

    /// <summary>
    /// A package the hub pushes (ReceiveNewDeployments) is queued, taken by the next deployment pass,
    /// fetched from the stand-in, run and reported deployed.
    /// </summary>
    [Fact]
    public async Task PushedPackageDeployment_IsRunByTheNextPass()
    {
        var mark = _backend.Mark();
        var file = $"pushed-{Guid.NewGuid():N}.sh";
        _backend.HandBytes("Update/" + file, System.Text.Encoding.UTF8.GetBytes("echo pushed > \"$(dirname \"$0\")/pushed.txt\"\n"));
        var mapping = ShellScriptMapping(file, DeploymentMappingDto.DeploymentMappingStatusEnum.ExecuteShellScript);
        _backend.Hand("api/device/GetDeploymentMappings", new[] { mapping });
        var hub = new HubConnector();
        Assert.True(await hub.StartHeardAsync(_backend));

        Assert.True(_backend.Push("hubs/development", "ReceiveNewDeployments", (object)new[] { mapping }) > 0);
        var update = await PassUntilReported(NewController(), mapping, mark);
        await hub.EndAsync();
        _backend.Drop("api/device/GetDeploymentMappings");

        Assert.Equal("pushed", File.ReadAllText(Path.Combine(_dir, "pushed.txt")).Trim());
        Assert.Contains("\"IsDeployed\":true", update);
    }

    /// <summary>
    /// A package still running at the next deployment pass is left alone there (no reset, no second
    /// start, no ticket); its end is reported as a short package's: deployed, ticket Stopped.
    /// </summary>
    [Fact]
    public async Task PackageStillRunningAtTheNextPass_IsLeftAlone_AndItsEndReported()
    {
        var mark = _backend.Mark();
        var file = $"slow-{Guid.NewGuid():N}.sh";
        var runs = Path.Combine(_dir, "slow.txt");
        _backend.HandBytes("Update/" + file, System.Text.Encoding.UTF8.GetBytes("echo started >> \"$(dirname \"$0\")/slow.txt\"\nsleep 5\necho done >> \"$(dirname \"$0\")/slow.txt\"\n"));
        var mapping = ShellScriptMapping(file);
        _backend.Hand("api/device/GetDeploymentMappings", new[] { mapping });
        var controller = NewController();

        for (var i = 0; i < 150 && !File.Exists(runs); i++)
        {
            if (_backend.Received("api/device/UpdateDeploymentMapping", mark).Count == 0)
                await controller.CheckForDeployments();
            await Task.Delay(100);
        }
        _backend.Drop("api/device/GetDeploymentMappings");
        await controller.CheckForDeployments();

        var state = Unescaped(Assert.Single(_backend.WaitReceived("api/Ticket/chanceTicketState", mark, 60000)));
        for (var i = 0; i < 100 && _backend.Received("api/device/UpdateDeploymentMapping", mark).Count < 3; i++)
            await Task.Delay(100);

        Assert.Contains(mapping.DeploymentTicketId.ToString(), state);
        Assert.Contains($"\"ChangedTaskState\":{(int)ChangedTicketState.Stopped}", state);
        var updates = _backend.Received("api/device/UpdateDeploymentMapping", mark).Select(Unescaped).ToList();
        Assert.Equal(3, updates.Count);
        Assert.All(updates.Skip(1), x => Assert.Contains("\"IsDeployed\":true", x));
        Assert.Equal(new[] { "started", "done" }, File.ReadAllLines(runs));
    }

    /// <summary>A running program under a name of its own and the ProcessStop job that names it.</summary>
    private (string Name, DeploymentDataDto Job, Process Application) ProcessStopJob()
    {
        var name = "wtx" + Random.Shared.Next(100000, 999999);
        var program = Path.Combine(_dir, name);
        File.Copy("/bin/sleep", program);
        File.SetUnixFileMode(program, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        var job = new DeploymentDataDto { DeploymentTyp = DeploymentDataDtoTyp.ProcessStop, RemoteAdress = string.Join(Environment.NewLine, "", "", "", name, "", "") };
        return (name, job, Process.Start(program, "300"));
    }

    /// <summary>
    /// A job the hub pushes (no package, DeploymentData names the job) runs through DeployAsync in
    /// the next pass, and the pass reports the mapping as the job settled it.
    /// </summary>
    [Fact]
    public async Task PushedJob_RunsThroughDeployAsync_AndIsReported()
    {
        var mark = _backend.Mark();
        var (_, job, started) = ProcessStopJob();
        using var application = started;
        var mapping = new DeploymentMappingDto
        {
            MappingID = Guid.NewGuid(),
            DeviceID = GlobalData.DeviceId,
            DeploymentTicketId = Guid.NewGuid(),
            DeploymentData = job
        };
        var hub = new HubConnector();
        Assert.True(await hub.StartHeardAsync(_backend));

        Assert.True(_backend.Push("hubs/development", "ReceiveNewDeployments", (object)new[] { mapping }) > 0);
        var update = await PassUntilReported(NewController(), mapping, mark);
        await hub.EndAsync();

        Assert.True(application.WaitForExit(10000));
        Assert.Contains("\"IsDeployed\":true", update);
    }

    /// <summary>
    /// A package that fails (exit code not accepted) or is missing at the stand-in is reported
    /// failed: the ticket goes to Error and the mapping is reported without deploy state.
    /// </summary>
    [Theory]
    [InlineData("echo broken >&2\nexit 3\n")]
    [InlineData(null)]
    public async Task BrokenPackageDeployment_IsReportedFailed(string script)
    {
        var mark = _backend.Mark();
        var file = $"broken-{Guid.NewGuid():N}.sh";
        if (script != null)
            _backend.HandBytes("Update/" + file, System.Text.Encoding.UTF8.GetBytes(script));
        var mapping = ShellScriptMapping(file);
        _backend.Hand("api/device/GetDeploymentMappings", new[] { mapping });

        var update = await PassUntilReported(NewController(), mapping, mark);
        _backend.Drop("api/device/GetDeploymentMappings");

        Assert.Contains("\"IsDeployed\":null", update);
        var state = Unescaped(Assert.Single(_backend.Received("api/Ticket/chanceTicketState", mark)));
        Assert.Contains(mapping.DeploymentTicketId.ToString(), state);
        Assert.Contains($"\"ChangedTaskState\":{(int)ChangedTicketState.Error}", state);
    }

    /// <summary>A PowerShell rollback script deployment as the agent keeps it until its rollback is due.</summary>
    private DeploymentMappingDto KeepTimedMapping(DateTime rollbackTimestamp) => KeepTimedMappings(rollbackTimestamp)[0];

    private List<DeploymentMappingDto> KeepTimedMappings(params DateTime[] rollbackTimestamps)
    {
        var mappings = rollbackTimestamps.Select(rollbackTimestamp => new DeploymentMappingDto
        {
            MappingID = Guid.NewGuid(),
            DeviceID = GlobalData.DeviceId,
            DeploymentConfig = "PowerShell@RollbackFirewallRule",
            IsDeployed = true,
            HasTimedRollback = true,
            RollbackTimestamp = rollbackTimestamp,
            DeploymentTicketId = Guid.NewGuid(),
            DeploymentData = new DeploymentDataDto
            {
                DataName = "Firewall rule",
                DeploymentScript = new DeploymentScriptDeviceDto { ScriptName = "RollbackFirewallRule", RollbackScriptContentCrypt = new byte[256] }
            }
        }).ToList();
        using var writer = new StreamWriter(GlobalData.PATH_AGENT_LOCALDEPLOYMENTMAPPING);
        new XmlSerializer(typeof(List<DeploymentMappingDto>)).Serialize(writer, mappings);
        return mappings;
    }

    /// <summary>
    /// The rollback script arrives encrypted for the machine key of Windows; that key store does not
    /// exist here, so the script cannot be read and the rollback ends as failed: the ticket goes to
    /// Error, the mapping is reported without deploy state and leaves the local list.
    /// </summary>
    [Fact]
    public async Task DueTimedRollback_ReportsItsOutcome_AndLeavesTheLocalList()
    {
        var mark = _backend.Mark();
        var mapping = KeepTimedMapping(DateTime.UtcNow.AddMinutes(-1));

        await new TimedRollbackDeploymentController(NullLogger<object>.Instance).CheckForTimedRollbackDeployments();

        var update = Unescaped(Assert.Single(_backend.WaitReceived("api/device/UpdateDeploymentMapping", mark)));
        Assert.Contains(mapping.MappingID.ToString(), update);
        Assert.Contains("\"IsDeployed\":null", update);
        var state = Unescaped(Assert.Single(_backend.WaitReceived("api/Ticket/chanceTicketState", mark)));
        Assert.Contains(mapping.DeploymentTicketId.ToString(), state);
        Assert.Contains($"\"ChangedTaskState\":{(int)ChangedTicketState.Error}", state);
        Assert.False(File.Exists(GlobalData.PATH_AGENT_LOCALDEPLOYMENTMAPPING));
    }

    [Fact]
    public async Task DueTimedRollback_RunsThoughALaterOneIsKept()
    {
        var mark = _backend.Mark();
        var mappings = KeepTimedMappings(DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddHours(1));

        await new TimedRollbackDeploymentController(NullLogger<object>.Instance).CheckForTimedRollbackDeployments();

        var update = Unescaped(Assert.Single(_backend.WaitReceived("api/device/UpdateDeploymentMapping", mark)));
        Assert.Contains(mappings[0].MappingID.ToString(), update);
        Assert.True(File.Exists(GlobalData.PATH_AGENT_LOCALDEPLOYMENTMAPPING));
    }

    [Fact]
    public async Task TimedRollbackNotYetDue_SendsNothing_AndStaysKept()
    {
        var mark = _backend.Mark();
        KeepTimedMapping(DateTime.UtcNow.AddHours(1));

        await new TimedRollbackDeploymentController(NullLogger<object>.Instance).CheckForTimedRollbackDeployments();

        Assert.Empty(_backend.Received("api/device/UpdateDeploymentMapping", mark));
        Assert.True(File.Exists(GlobalData.PATH_AGENT_LOCALDEPLOYMENTMAPPING));
    }

    private sealed class NullLoggerService : ILoggerService
    {
        public ILogger<T> CreateLogger<T>() => NullLogger<T>.Instance;
    }

    /// <summary>
    /// A ProcessStop job ends the named application, tells the user by an incident and closes the
    /// deployment's ticket.
    /// </summary>
    [Fact]
    public async Task ProcessStopJob_EndsTheApplication_AndReportsIt()
    {
        var mark = _backend.Mark();
        var (name, job, started) = ProcessStopJob();
        using var application = started;

        var controller = new DeploymentController(new NullLoggerService());
        var ticketId = Guid.NewGuid();
        controller.deploymentHelper.SetCurrentDeployment(new DeploymentMappingDto { MappingID = Guid.NewGuid(), DeploymentTicketId = ticketId });

        await controller.DeployAsync(job, null, CancellationToken.None);

        Assert.True(application.WaitForExit(10000));
        Assert.True(controller.deploymentHelper.GetIsDeployed());
        Assert.Contains(name, Unescaped(Assert.Single(_backend.WaitReceived("api/Ticket/deviceIncident", mark))));
        var state = Unescaped(Assert.Single(_backend.WaitReceived("api/Ticket/chanceTicketState", mark)));
        Assert.Contains(ticketId.ToString(), state);
        Assert.Contains($"\"ChangedTaskState\":{(int)ChangedTicketState.NotApproved}", state);
    }

    /// <summary>
    /// A printer job whose printer helper fails (no PowerShell here) is reported failed: not
    /// deployed, and the deployment's ticket goes to the job's failure state.
    /// </summary>
    [Theory]
    [InlineData(DeploymentDataDtoTyp.InstallPrinter, ChangedTicketState.Error)]
    [InlineData(DeploymentDataDtoTyp.RemovePrinter, ChangedTicketState.ForwardedToTechnician)]
    public async Task PrinterJob_ThatFails_IsReportedFailed(DeploymentDataDtoTyp type, ChangedTicketState failed)
    {
        var mark = _backend.Mark();
        var controller = new DeploymentController(new NullLoggerService());
        var ticketId = Guid.NewGuid();
        controller.deploymentHelper.SetCurrentDeployment(new DeploymentMappingDto { MappingID = Guid.NewGuid(), DeploymentTicketId = ticketId });

        await controller.DeployAsync(new DeploymentDataDto { DeploymentTyp = type, Content = "Office", RemoteAdress = "192.0.2.10" }, null, CancellationToken.None);

        Assert.False(controller.deploymentHelper.GetIsDeployed());
        var state = Unescaped(Assert.Single(_backend.WaitReceived("api/Ticket/chanceTicketState", mark)));
        Assert.Contains(ticketId.ToString(), state);
        Assert.Contains($"\"ChangedTaskState\":{(int)failed}", state);
    }

    /// <summary>
    /// A monitored shell-script deployment, which the monitoring does not check, raises no alert.
    /// </summary>
    [Fact]
    public async Task MonitoredScriptDeployment_ThatIsNotChecked_RaisesNoAlert()
    {
        var mark = _backend.Mark();
        GlobalData.MonitoredDeployments = new List<DeploymentMappingDto>
        {
            new DeploymentMappingDto { MappingID = Guid.NewGuid(), Type = welreTix.netcore.Data.ClientDto.DeploymentMappingType.Script, DeploymentConfig = "ShellScript@install.sh", DeploymentData = new DeploymentDataDto { DataName = "install.sh" } }
        };

        await new DeploymentMonitoringController(NullLogger<object>.Instance).HandleMonitoredDeployments();

        Assert.DoesNotContain(_backend.WaitReceived("api/Ticket/deviceIncident", mark, 5000), r => r.Body.Contains("Deployment monitoring"));
        GlobalData.MonitoredDeployments = new List<DeploymentMappingDto>();
    }
}
