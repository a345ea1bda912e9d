using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;
using welreTix.agent_WorkerService;
using welreTix.agent_WorkerService.BackgroudServices;
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.Data.Dto.Gateway;
using welreTix.netcore.Enum;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.WebAPI;
using welreTix.Tests;

/// <summary>
/// The agent's hosted services, each taken from the agent's own host (Program.CreateHostBuilder)
/// with the clients Program sets up, against the backend stand-in (EnviromentState.Test) and, for
/// the basic devices, a local SNMP agent on port 161.
/// </summary>
[Collection("backend")]
public class HostedServiceTests : IDisposable, IClassFixture<SnmpPortAgentFixture>
{
    private readonly BackendFixture _backend;
    private readonly SnmpPortAgentFixture _snmp;
    private readonly IHost _host;

    public HostedServiceTests(BackendFixture backend, SnmpPortAgentFixture snmp)
    {
        _backend = backend;
        _snmp = snmp;
        GlobalData.CurrentEnviroment = EnviromentState.Test;
        GlobalData.DeviceId = Guid.NewGuid();
        HardwareRestClient.CurrentToken = null;
        GlobalData.ServiceFolder = Path.Combine(Path.GetTempPath(), "welreTix-agent-tests");
        Directory.CreateDirectory(GlobalData.ServiceFolder);
        Program.SetLinuxPaths();
        _host = Program.CreateHostBuilder(Array.Empty<string>()).Build();
        Program.InitClient(
            _host.Services.GetRequiredService<ILogger<ConnectionsMediator>>(),
            _host.Services.GetRequiredService<ILogger<HardwareRestClient>>(),
            _host.Services.GetRequiredService<ILogger<welretixRestClient>>(),
            _host.Services.GetRequiredService<ILogger<RemoteRestClient>>()).GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        GlobalData.ReportTaskRunning = false;
        GlobalData.EventTaskRunning = false;
        GlobalData.IntervalTaskRunning = false;
        GlobalData.WebsiteTaskRunning = false;
        GlobalData.DeploymentMonitoringTaskRunning = false;
        GlobalData.DeploymentTaskRunning = false;
        SetInternal(nameof(GlobalData.IsGatewayDevice), false);
        SetInternal(nameof(GlobalData.IsGateway), false);
        GlobalData.GatewayConfigurations = new List<GatewayConfiguration>();
        _host.Dispose();
    }

    private async Task<T> Start<T>() where T : IHostedService
    {
        var service = _host.Services.GetServices<IHostedService>().OfType<T>().Single();
        await service.StartAsync(CancellationToken.None);
        return service;
    }

    /// <summary>
    /// GlobalData values the agent takes from its device data (internal setters).
    /// </summary>
    private static void SetInternal(string name, object value) => typeof(GlobalData).GetProperty(name).SetValue(null, value);

    private static void WaitFor(Func<bool> condition)
    {
        var until = DateTime.UtcNow.AddSeconds(30);
        while (!condition() && DateTime.UtcNow < until)
            Thread.Sleep(100);
    }

    [Fact]
    public async Task Cleanup_SavesTheStateWhereTheNextStartReadsIt()
    {
        var saved = Path.Combine(GlobalData.ServiceFolder, "oldservice.txt");
        File.Delete(saved);

        var service = await Start<CleanupHostedService>();
        await service.StopAsync(CancellationToken.None);

        Assert.True(File.Exists(saved));
    }

    [Fact]
    public async Task MainTick_ArmsTheTickTask()
    {
        GlobalData.TickTaskRunning = false;
        GlobalData.TickTaskDelay = 5;

        var service = await Start<MainTickService>();
        WaitFor(() => GlobalData.TickTaskRunning);
        await service.StopAsync(CancellationToken.None);

        Assert.True(GlobalData.TickTaskRunning);
        Assert.Equal(10000, GlobalData.TickTaskDelay);
    }

    [Fact]
    public async Task HeartBeat_SendsTheHeartbeatOfTheKnownDevice_InItsRhythm()
    {
        var mark = _backend.Mark();
        GlobalData.MonitoringSettings.HeartBeat = 1;
        GlobalData.ReportTaskRunning = true;

        var service = await Start<HeartBeatService>();
        var beats = _backend.WaitReceived("api/Availability/SetHeartbeatDataRemote", mark);
        await service.StopAsync(CancellationToken.None);

        Assert.Contains(GlobalData.DeviceId.ToString(), beats.First().Body);
    }

    [Fact]
    public async Task ReportTick_RunsTheReportTimer()
    {
        GlobalData.ReportTick = 0;
        GlobalData.ReportTaskDelay = 50;
        GlobalData.ReportTaskRunning = true;

        var service = await Start<ReportTickService>();
        WaitFor(() => GlobalData.ReportTick >= 2);
        await service.StopAsync(CancellationToken.None);

        Assert.True(GlobalData.ReportTick >= 2);
    }

    [Fact]
    public async Task CheckForDeviceEvents_PollsTheDeviceEvents()
    {
        var mark = _backend.Mark();
        GlobalData.EventTaskDelay = 100;
        GlobalData.EventTaskRunning = true;

        var service = await Start<CheckForDeviceEventsService>();
        var polls = _backend.WaitReceived("api/TaskEvent/getLastDeviceEventList", mark);
        await service.StopAsync(CancellationToken.None);

        Assert.NotEmpty(polls);
    }

    [Fact]
    public async Task IntervalLoop_SendsTheQueuedPowerStates()
    {
        var mark = _backend.Mark();
        GlobalData.NotSendedPowerstates.Clear();
        GlobalData.NotSendedPowerstates.Add(new DeviceDtoWithPowerState() { DeviceDto = GlobalData.DeviceId, State = 3 });
        GlobalData.IntervalTaskDelay = 100;
        GlobalData.IntervalTaskRunning = true;

        var service = await Start<IntervalLoopService>();
        var sent = _backend.WaitReceived("api/device/SetPowerStateByDeviceId", mark);
        WaitFor(() => GlobalData.NotSendedPowerstates.Count == 0);
        await service.StopAsync(CancellationToken.None);

        Assert.Contains(GlobalData.DeviceId.ToString(), sent.First().Body);
        Assert.Empty(GlobalData.NotSendedPowerstates);
    }

    [Fact]
    public async Task WebsiteWatcher_ReportsASiteThatDoesNotAnswer_Once()
    {
        var mark = _backend.Mark();
        var site = new WebSiteAppDto() { Id = Guid.NewGuid(), DeviceId = GlobalData.DeviceId, Url = "http://127.0.0.1:9/", IsActiv = true };
        SetInternal(nameof(GlobalData.WebSites), new List<WebSiteAppDto>() { site });
        GlobalData.WebsitesToWatch = null;
        GlobalData.WebsiteTaskDelay = 100;
        GlobalData.WebsiteTaskRunning = true;

        var service = await Start<WebsiteWatcherService>();
        var reports = _backend.WaitReceived("api/Availability/UpdateWebSiteStatus", mark);
        Thread.Sleep(1000);
        reports = _backend.Received("api/Availability/UpdateWebSiteStatus", mark);
        await service.StopAsync(CancellationToken.None);

        Assert.Contains(site.Id.ToString(), Assert.Single(reports).Body);
        Assert.True(Assert.Single(GlobalData.WebsitesToWatch).SendIncident);
    }

    [Fact]
    public async Task MonitorDeployments_ChecksTheMonitoredDeployments()
    {
        GlobalData.MonitoredDeployments = null;
        GlobalData.DeploymentMonitoringTaskDelay = 100;
        GlobalData.DeploymentMonitoringTaskRunning = true;

        var service = await Start<MonitorDeploymentsService>();
        WaitFor(() => GlobalData.MonitoredDeployments != null);
        await service.StopAsync(CancellationToken.None);

        Assert.NotNull(GlobalData.MonitoredDeployments);
    }

    [Fact]
    public async Task CheckForDeployments_PollsTheDeploymentsOfTheDevice()
    {
        var mark = _backend.Mark();
        GlobalData.DeploymentTaskDelay = 100;
        GlobalData.DeploymentTaskRunning = true;

        var service = await Start<CheckForDeploymentsService>();
        var polls = _backend.WaitReceived("api/device/GetDeploymentMappings", mark);
        await service.StopAsync(CancellationToken.None);

        Assert.NotEmpty(polls);
    }

    [Fact]
    public async Task GatewayWorker_RunsTheGatewayCycle_OnAGateway()
    {
        Directory.CreateDirectory(GlobalData.PATH_AGENT_DEPLOYMENTS);
        if (Directory.Exists(GlobalData.PATH_AGENT_PROVIDE))
            Directory.Delete(GlobalData.PATH_AGENT_PROVIDE, true);
        SetInternal(nameof(GlobalData.IsGatewayDevice), true);

        var service = await Start<GatewayWorkerService>();
        WaitFor(() => Directory.Exists(GlobalData.PATH_AGENT_PROVIDE_SHARE_FILES));
        await service.StopAsync(CancellationToken.None);

        Assert.True(Directory.Exists(GlobalData.PATH_AGENT_PROVIDE_SHARE_FILES));
    }

    [Fact]
    public async Task TimedRollback_ReportsTheDueRollback_AndForgetsIt()
    {
        var mark = _backend.Mark();
        var mapping = new DeploymentMappingDto() { MappingID = Guid.NewGuid(), HasTimedRollback = true, RollbackTimestamp = DateTime.UtcNow.AddMinutes(-1), DeploymentConfig = "Script@rollback", CreateNoTicket = true };
        using (var writer = new StreamWriter(GlobalData.PATH_AGENT_LOCALDEPLOYMENTMAPPING))
            new XmlSerializer(typeof(List<DeploymentMappingDto>)).Serialize(writer, new List<DeploymentMappingDto>() { mapping });
        GlobalData.DeploymentTaskDelay = 100;
        GlobalData.DeploymentTaskRunning = true;

        var service = await Start<CheckForTimedRollbackDeploymentsService>();
        var updates = _backend.WaitReceived("api/device/UpdateDeploymentMapping", mark);
        WaitFor(() => !File.Exists(GlobalData.PATH_AGENT_LOCALDEPLOYMENTMAPPING));
        await service.StopAsync(CancellationToken.None);

        Assert.Contains(mapping.MappingID.ToString(), Assert.Single(updates).Body);
        Assert.False(File.Exists(GlobalData.PATH_AGENT_LOCALDEPLOYMENTMAPPING));
    }

    [Fact]
    public async Task BasicDeviceWatcher_ReportsTheSnmpLimitADeviceIsOver()
    {
        var mark = _backend.Mark();
        // hrSystemProcesses of the local SNMP agent: this machine runs one process at least, far
        // fewer than 100000.
        var reached = Guid.NewGuid();
        var warn = new WarnLimitListDto { Id = Guid.NewGuid(), WarnLimit = new List<WarnLimitBase> { new WarnLimitBase { Id = reached, Level = 1, Value = 1 }, new WarnLimitBase { Id = Guid.NewGuid(), Level = 2, Value = 100000 } } };
        var limit = new SnmpDataWithWarnlimit { Id = Guid.NewGuid(), Type = welreTix.netcore.Controller.Recognizer.ServiceRecognizer.SnmpType.Get, Oid = "1.3.6.1.2.1.25.1.6.0", Name = "processes", LimitTime = 10, ReportTime = 10, WarnLimitDto = warn };
        var snmp = new SNMPLimitBase { Id = Guid.NewGuid(), Snmp = new List<SnmpUserData>(), Snmps = new List<SnmpDataWithWarnlimit> { limit } };
        var device = new DeviceToPing { DeviceId = Guid.NewGuid(), DeviceLink = _snmp.Address.ToString(), DeviceName = "printer", Requests = new ServiceRequestDto { Snmps = new List<SNMPLimitBase> { snmp } } };
        _backend.HandJson("api/device/GetPingDevicesWithAdapters", JsonConvert.SerializeObject(new[] { device }));
        GlobalData.SnmpDiscoveryAddress = _snmp.Address;
        GlobalData.logger = _host.Services.GetRequiredService<ILogger<GlobalData>>();
        GlobalData.CurrentDeviceData = new DeviceDto();
        SetInternal(nameof(GlobalData.IsGateway), true);

        var service = await Start<BasicDeviceWatcherService>();
        var reports = _backend.WaitReceived("api/gateway/InsertWarnLimits", mark, 180000);
        await service.StopAsync(CancellationToken.None);

        Assert.Contains(reached.ToString(), reports.First().Body);
    }

    [Fact]
    public async Task DeviceEvents_FindTheSnmpServiceOfADevice()
    {
        var mark = _backend.Mark();
        var device = Guid.NewGuid();
        var text = JsonConvert.SerializeObject(new[] { new ServiceLinksForDevicesBase { DeviceId = device, IpAddress = _snmp.Address.ToString(), Art = ArtOfProgrammingType.SNMP } });
        _backend.Hand("api/TaskEvent/getLastDeviceEventList", new[] { new { TaskEventId = Guid.NewGuid(), RefTaskId = Guid.NewGuid(), TaskEventSubType = (int)DeviceTaskEventSubType.RequestServicesStarted, Creationdate = DateTimeOffset.Now, SubExtentionText = text, UserName = "tester" } }, once: true);
        GlobalData.SnmpDiscoveryAddress = _snmp.Address;
        GlobalData.ReceiverFlag = HubInitState.None;
        GlobalData.EventTaskDelay = 100;
        GlobalData.EventTaskRunning = true;

        var service = await Start<CheckForDeviceEventsService>();
        var posted = _backend.WaitReceived("api/TaskEvent/addDeviceEvent", mark, 60000);
        await service.StopAsync(CancellationToken.None);

        var answer = JObject.Parse(Assert.Single(posted).Body);
        Assert.Equal((int)DeviceTaskEventSubType.RequestServicesFinishedSuccessfully, answer["TaskEventSubType"].Value<int>());
        Assert.Contains(device.ToString(), answer["SubExtentionText"].Value<string>());
    }

    [Fact]
    public async Task CheckForDeployments_ForwardsTheTerminalBookings_OfATimeTrackingGateway()
    {
        var mark = _backend.Mark();
        SetInternal(nameof(GlobalData.IsGatewayDevice), true);
        GlobalData.GatewayConfigurations = new List<GatewayConfiguration> { new GatewayConfiguration { DeviceID = GlobalData.DeviceId, ConfigurationType = GatewayConfigurationType.TimeTracking } };
        File.WriteAllText(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "TimeTrackingRequests.json"), "[{\"TrackingId\":\"E2009999\",\"TimeStamp\":\"2026-01-01T08:00:00+00:00\"}]");
        GlobalData.DeploymentTaskDelay = 100;
        GlobalData.DeploymentTaskRunning = true;

        var service = await Start<CheckForDeploymentsService>();
        var bookings = _backend.WaitReceived("api/Attendance/writeAttendanceListInDatabaseByGateway", mark);
        await service.StopAsync(CancellationToken.None);
        File.Delete(Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "TimeTrackingRequests.json"));

        Assert.Contains("E2009999", bookings.First().Body);
    }
}
