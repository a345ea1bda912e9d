using System.Diagnostics;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using welreTix.netcore;
using welreTix.netcore.Controller;
using welreTix.netcore.Data;
using welreTix.netcore.Data.Enums;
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
    /// shell script here) and reports it deployed.
    /// </summary>
    [Fact]
    public async Task AssignedPackageDeployment_IsFetched_Run_AndReportedDeployed()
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
        _backend.Hand("api/device/GetDeploymentMappings", new[] { mapping });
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

    /// <summary>A PowerShell rollback script deployment as the agent keeps it until its rollback is due.</summary>
    private DeploymentMappingDto KeepTimedMapping(DateTime rollbackTimestamp)
    {
        var mapping = new DeploymentMappingDto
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
        };
        using var writer = new StreamWriter(GlobalData.PATH_AGENT_LOCALDEPLOYMENTMAPPING);
        new XmlSerializer(typeof(List<DeploymentMappingDto>)).Serialize(writer, new List<DeploymentMappingDto> { mapping });
        return mapping;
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
        var name = "wtx" + Random.Shared.Next(100000, 999999);
        var program = Path.Combine(_dir, name);
        File.Copy("/bin/sleep", program);
        File.SetUnixFileMode(program, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        using var application = Process.Start(program, "300");

        var controller = new DeploymentController(new NullLoggerService());
        var ticketId = Guid.NewGuid();
        controller.deploymentHelper.SetCurrentDeployment(new DeploymentMappingDto { MappingID = Guid.NewGuid(), DeploymentTicketId = ticketId });
        var job = new DeploymentDataDto
        {
            DeploymentTyp = DeploymentDataDtoTyp.ProcessStop,
            RemoteAdress = string.Join(Environment.NewLine, "", "", "", name, "", "")
        };

        await controller.DeployAsync(job, null, CancellationToken.None);

        Assert.True(application.WaitForExit(10000));
        Assert.True(controller.deploymentHelper.GetIsDeployed());
        Assert.Contains(name, Unescaped(Assert.Single(_backend.WaitReceived("api/Ticket/deviceIncident", mark))));
        var state = Unescaped(Assert.Single(_backend.WaitReceived("api/Ticket/chanceTicketState", mark)));
        Assert.Contains(ticketId.ToString(), state);
        Assert.Contains($"\"ChangedTaskState\":{(int)ChangedTicketState.NotApproved}", state);
    }
}
