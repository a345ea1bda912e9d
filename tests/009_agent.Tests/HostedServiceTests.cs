using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Xml.Serialization;
using welreTix.agent_WorkerService;
using welreTix.agent_WorkerService.BackgroudServices;
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.WebAPI;
using welreTix.Tests;

/// <summary>
/// The agent's hosted services, each taken from the agent's own host (Program.CreateHostBuilder)
/// with the clients Program sets up, against the backend stand-in (EnviromentState.Test).
/// </summary>
[Collection("backend")]
public class HostedServiceTests : IDisposable
{
    private readonly BackendFixture _backend;
    private readonly IHost _host;

    public HostedServiceTests(BackendFixture backend)
    {
        _backend = backend;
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
    public async Task BasicDeviceWatcher_LoadsTheDevicesToWatch()
    {
        var mark = _backend.Mark();

        var service = await Start<BasicDeviceWatcherService>();
        var loads = _backend.WaitReceived("api/device/GetPingDevicesWithAdapters", mark);
        await service.StopAsync(CancellationToken.None);

        Assert.NotEmpty(loads);
    }

    [Fact]
    public async Task MainTick_StartsFromTheDefaults_OrFromTheStateSavedAtTheLastStop()
    {
        File.Delete(Path.Combine(GlobalData.ServiceFolder, "oldservice.txt"));
        GlobalData.MonitoringSettings = new MonitoringClass();
        var first = await Start<MainTickService>();
        await first.StopAsync(CancellationToken.None);
        Assert.Equal(900, GlobalData.MonitoringSettings.HeartBeat);

        var unsent = new ReportDto() { DeviceId = GlobalData.DeviceId, ReportType = welreTix.netcore.Enum.ReportsType.UsageReport, ReportJson = Guid.NewGuid().ToString() };
        GlobalData.NotSendedReports = new List<ReportDto>() { unsent };
        GlobalData.MonitoringSettings.HeartBeat = 20;
        await (await Start<CleanupHostedService>()).StopAsync(CancellationToken.None);
        GlobalData.NotSendedReports = new List<ReportDto>();
        GlobalData.MonitoringSettings = new MonitoringClass();

        var next = await Start<MainTickService>();
        await next.StopAsync(CancellationToken.None);

        Assert.Contains(GlobalData.NotSendedReports, x => x.ReportJson == unsent.ReportJson);
        Assert.Equal(20, GlobalData.MonitoringSettings.HeartBeat);
    }
}
