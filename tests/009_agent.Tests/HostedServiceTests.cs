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
        GlobalData.logger = _host.Services.GetRequiredService<ILogger<GlobalData>>();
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
        GlobalData.IsTimetrackingDevice = false;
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
    public async Task MainTick_TicksTheKnownDevice_SendingWhatChanged()
    {
        var mark = _backend.Mark();
        GlobalData.CurrentDeviceData = new DeviceDto() { Name = "other" };
        GlobalData.UpdateDeviceInfo = true;

        var service = await Start<MainTickService>();
        var updates = _backend.WaitReceived("api/watcher/UpdateDevice", mark, 60000);
        await service.StopAsync(CancellationToken.None);

        Assert.Contains(GlobalData.DeviceId.ToString(), updates.First().Body);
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
    public async Task ReportTick_SendsTheReportsOfTheDevice()
    {
        var mark = _backend.Mark();
        var deviceInfo = _host.Services.GetRequiredService<welreTix.netcore.Interfaces.IDeviceInfo>();
        deviceInfo.GetDeviceInfo();
        deviceInfo.InitializeReportService();
        GlobalData.ReportTick = -1;
        GlobalData.ReportTaskDelay = 50;
        GlobalData.ReportTaskRunning = true;

        var service = await Start<ReportTickService>();
        var reports = _backend.WaitReceived("api/report/SendReportList", mark, 60000);
        await service.StopAsync(CancellationToken.None);

        Assert.Contains(GlobalData.DeviceId.ToString(), reports.First().Body);
    }

    [Fact]
    public async Task CheckForDeviceEvents_AnswersTheEventHanded()
    {
        var mark = _backend.Mark();
        _backend.Hand("api/TaskEvent/getLastDeviceEventList", new[] { new { TaskEventId = Guid.NewGuid(), RefTaskId = Guid.NewGuid(), TaskEventSubType = (int)welreTix.netcore.Enum.DeviceTaskEventSubType.RequestRemoteAccess, Creationdate = DateTimeOffset.Now } }, once: true);
        GlobalData.EventTaskDelay = 100;
        GlobalData.EventTaskRunning = true;

        var service = await Start<CheckForDeviceEventsService>();
        var answers = _backend.WaitReceived("api/TaskEvent/addDeviceEvent", mark);
        await service.StopAsync(CancellationToken.None);

        Assert.Contains("\"TaskEventSubType\":" + (int)welreTix.netcore.Enum.DeviceTaskEventSubType.RequestRemoteAccessStarted, answers.First().Body);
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

    /// <summary>
    /// A shell-script package assigned through GetDeploymentMappings: one pass fetches it from the
    /// stand-in, runs it and reports the mapping deployed from its exit code.
    /// </summary>
    [Fact]
    public async Task CheckForDeployments_RunsTheAssignedPackage_AndReportsItDeployed()
    {
        var mark = _backend.Mark();
        var marker = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "installed.txt");
        File.Delete(marker);
        _backend.HandBytes("Update/install.sh", System.Text.Encoding.UTF8.GetBytes("echo installed > \"$(dirname \"$0\")/installed.txt\"\n"));
        var mapping = new DeploymentMappingDto()
        {
            MappingID = Guid.NewGuid(),
            DeviceID = GlobalData.DeviceId,
            DeploymentConfig = "ShellScript@install.sh",
            DeploymentTicketId = Guid.NewGuid(),
            MappingData = new DeploymentMappingDto() { Content = new List<DeploymentDataSettingParameterDto>() { new DeploymentDataSettingParameterDto() { Name = "FileName", Value = "install.sh" } } }
        };
        _backend.Hand("api/device/GetDeploymentMappings", new[] { mapping });
        GlobalData.DeploymentTaskDelay = 60000;
        GlobalData.DeploymentTaskRunning = true;

        var service = await Start<CheckForDeploymentsService>();
        Assert.NotEmpty(_backend.WaitReceived("api/Ticket/chanceTicketState", mark, 60000));
        WaitFor(() => _backend.Received("api/device/UpdateDeploymentMapping", mark).Count >= 3);
        await service.StopAsync(CancellationToken.None);
        _backend.Drop("api/device/GetDeploymentMappings");

        Assert.Equal("installed", File.ReadAllText(marker).Trim());
        var reported = _backend.Received("api/device/UpdateDeploymentMapping", mark).Last().Body.Replace("\\\"", "\"");
        Assert.Contains(mapping.MappingID.ToString(), reported);
        Assert.Contains("\"IsDeployed\":true", reported);
    }

    /// <summary>
    /// A Chocolatey job the hub pushes runs in the agent's deployment pass: with no choco on this
    /// machine no package is found, so its task goes to Error and the mapping is reported not
    /// deployed (running, then without deploy state) with the "Choco UnInstall Result" incident;
    /// the next pass asks the backend for the next deployment.
    /// </summary>
    [Fact]
    public async Task CheckForDeployments_ReportsAPushedChocoJob_AndGoesOn()
    {
        var mark = _backend.Mark();
        var (job, hub, service) = await PushChocoUninstall("git");
        var incident = _backend.WaitReceived("api/Ticket/deviceIncident", mark);
        var state = _backend.WaitReceived("api/Ticket/chanceTicketState", mark);
        var next = _backend.WaitReceived("api/device/GetDeploymentMappings", _backend.Mark());
        await service.StopAsync(CancellationToken.None);
        await hub.EndAsync();

        Assert.Contains("Choco UnInstall Result", Assert.Single(incident).Body);
        var taskState = Assert.Single(state).Body.Replace("\\\"", "\"");
        Assert.Contains(job.DeploymentData.CurrentTaskId.ToString(), taskState);
        Assert.Contains($"\"ChangedTaskState\":{(int)ChangedTicketState.Error}", taskState);
        var reported = _backend.Received("api/device/UpdateDeploymentMapping", mark).Select(x => x.Body.Replace("\\\"", "\"")).ToList();
        Assert.Equal(2, reported.Count);
        Assert.All(reported, x => Assert.Contains(job.MappingID.ToString(), x));
        Assert.Contains("\"IsDeployed\":null", reported.Last());
        Assert.NotEmpty(next);
    }

    /// <summary>
    /// Pushes a Chocolatey uninstall job of content through the hub and starts the deployment pass.
    /// </summary>
    private async Task<(DeploymentMappingDto Job, welreTix.netcore.Instance.Hubs.DataConnectors.HubConnector Hub, CheckForDeploymentsService Service)> PushChocoUninstall(string content)
    {
        var job = new DeploymentMappingDto() { MappingID = Guid.NewGuid(), DeviceID = GlobalData.DeviceId, DeploymentTicketId = Guid.NewGuid(), DeploymentData = new DeploymentDataDto() { DeploymentTyp = welreTix.netcore.Data.Enums.DeploymentDataDtoTyp.ChocoUninstall, Content = content, CurrentTaskId = Guid.NewGuid() } };
        var hub = new welreTix.netcore.Instance.Hubs.DataConnectors.HubConnector();
        Assert.True(await hub.StartHeardAsync(_backend));
        Assert.True(_backend.Push("hubs/development", "ReceiveNewDeployments", (object)new[] { job }) > 0);
        GlobalData.DeploymentTaskDelay = 100;
        GlobalData.DeploymentTaskRunning = true;
        return (job, hub, await Start<CheckForDeploymentsService>());
    }

    /// <summary>
    /// A pushed Chocolatey job of two packages, where choco fails the first and uninstalls the
    /// last, is reported failed: its task goes to Error and the incident says so.
    /// </summary>
    [Fact]
    public async Task CheckForDeployments_ReportsAPushedChocoJob_FailedWhenOnePackageFails()
    {
        var mark = _backend.Mark();
        // A choco on PATH that finds every package and fails to uninstall package "a" only.
        var bin = Directory.CreateTempSubdirectory("choco-").FullName;
        File.WriteAllText(Path.Combine(bin, "choco"), "#!/bin/sh\ncase \"$1 $2\" in\n  search*) echo \"$2|1.0\" ;;\n  *\" a\") exit 1 ;;\nesac\n");
        File.SetUnixFileMode(Path.Combine(bin, "choco"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        try
        {
            var (_, hub, service) = await PushChocoUninstall("a" + Environment.NewLine + "b");
            var incident = _backend.WaitReceived("api/Ticket/deviceIncident", mark);
            var state = _backend.WaitReceived("api/Ticket/chanceTicketState", mark);
            await service.StopAsync(CancellationToken.None);
            await hub.EndAsync();

            Assert.Contains("Choco deinstallation fehlgeschlagen", Assert.Single(incident).Body);
            Assert.NotEmpty(state);
            Assert.All(state, x => Assert.Contains($"\"ChangedTaskState\":{(int)ChangedTicketState.Error}", x.Body.Replace("\\\"", "\"")));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(bin, true);
        }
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

    /// <summary>
    /// A Get limit and two Walk limits of one basic device, each checked against its own answers:
    /// the limits the device is over are reported with their level, the one it is under is not.
    /// </summary>
    [Fact]
    public async Task BasicDeviceWatcher_ReportsTheSnmpLimitsADeviceIsOver_NotTheOneItIsUnder()
    {
        var mark = _backend.Mark();
        // Of the local SNMP agent: hrSystemProcesses (one process at least, far fewer than 100000),
        // and its notification targets, where the subtrees under the timeout and retry count of
        // target "walk" hold those of "walk2", 2500 (over 1) and 7 (under 1000).
        var reached = Guid.NewGuid();
        var over = Guid.NewGuid();
        var under = Guid.NewGuid();
        SnmpDataWithWarnlimit Limit(welreTix.netcore.Controller.Recognizer.ServiceRecognizer.SnmpType type, string oid, Guid level, double value) => new SnmpDataWithWarnlimit { Id = Guid.NewGuid(), Type = type, Oid = oid, Name = oid, LimitTime = 10, ReportTime = 10, WarnLimitDto = new WarnLimitListDto { Id = Guid.NewGuid(), WarnLimit = new List<WarnLimitBase> { new WarnLimitBase { Id = level, Level = 1, Value = value }, new WarnLimitBase { Id = Guid.NewGuid(), Level = 2, Value = 100000 } } } };
        var walk = welreTix.netcore.Controller.Recognizer.ServiceRecognizer.SnmpType.Walk;
        var snmp = new SNMPLimitBase { Id = Guid.NewGuid(), Snmp = new List<SnmpUserData>(), Snmps = new List<SnmpDataWithWarnlimit> { Limit(welreTix.netcore.Controller.Recognizer.ServiceRecognizer.SnmpType.Get, "1.3.6.1.2.1.25.1.6.0", reached, 1), Limit(walk, "1.3.6.1.6.3.12.1.2.1.4.119.97.108.107", over, 1), Limit(walk, "1.3.6.1.6.3.12.1.2.1.5.119.97.108.107", under, 1000) } };
        var device = new DeviceToPing { DeviceId = Guid.NewGuid(), DeviceLink = _snmp.Address.ToString(), DeviceName = "printer", Requests = new ServiceRequestDto { Snmps = new List<SNMPLimitBase> { snmp } } };
        _backend.HandJson("api/device/GetPingDevicesWithAdapters", JsonConvert.SerializeObject(new[] { device }));
        GlobalData.SnmpDiscoveryAddress = _snmp.Address;
        GlobalData.logger = _host.Services.GetRequiredService<ILogger<GlobalData>>();
        GlobalData.CurrentDeviceData = new DeviceDto();
        SetInternal(nameof(GlobalData.IsGateway), true);

        var service = await Start<BasicDeviceWatcherService>();
        _backend.WaitReceived("api/gateway/InsertWarnLimits", mark, 180000);
        string Reported() => string.Concat(_backend.Received("api/gateway/InsertWarnLimits", mark).Select(x => x.Body));
        WaitFor(() => Reported().Contains(reached.ToString()) && Reported().Contains(over.ToString()));
        await service.StopAsync(CancellationToken.None);

        Assert.Contains(reached.ToString(), Reported());
        Assert.Contains(over.ToString(), Reported());
        Assert.DoesNotContain(under.ToString(), Reported());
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

    /// <summary>
    /// A booking waiting at the start goes out on the first pass; one written later, after a pass
    /// reloaded the gateway configurations (the stand-in sends none), on a later pass.
    /// </summary>
    [Fact]
    public async Task CheckForDeployments_ForwardsTheTerminalBookings_OfATimeTrackingGateway()
    {
        var mark = _backend.Mark();
        var requests = Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "TimeTrackingRequests.json");
        SetInternal(nameof(GlobalData.IsGatewayDevice), true);
        GlobalData.IsTimetrackingDevice = true;
        var atStart = new List<GatewayConfiguration> { new GatewayConfiguration { DeviceID = GlobalData.DeviceId, ConfigurationType = GatewayConfigurationType.TimeTracking } };
        GlobalData.GatewayConfigurations = atStart;
        File.WriteAllText(requests, "[{\"TrackingId\":\"E2009999\",\"TimeStamp\":\"2026-01-01T08:00:00+00:00\"}]");
        _backend.Hand("api/Attendance/writeAttendanceListInDatabaseByGateway", new object[0]);
        GlobalData.DeploymentTaskDelay = 100;
        GlobalData.DeploymentTaskRunning = true;

        var service = await Start<CheckForDeploymentsService>();
        var bookings = _backend.WaitReceived("api/Attendance/writeAttendanceListInDatabaseByGateway", mark);
        WaitFor(() => !File.Exists(requests) && GlobalData.GatewayConfigurations != atStart);
        File.WriteAllText(requests, "[{\"TrackingId\":\"E2008888\",\"TimeStamp\":\"2026-01-01T09:00:00+00:00\"}]");
        var later = _backend.WaitReceived("api/Attendance/writeAttendanceListInDatabaseByGateway", bookings.Last().Seq);
        await service.StopAsync(CancellationToken.None);
        _backend.Drop("api/Attendance/writeAttendanceListInDatabaseByGateway");
        File.Delete(requests);

        Assert.Contains("E2009999", bookings.First().Body);
        Assert.Contains("E2008888", Assert.Single(later).Body);
    }

    [Fact]
    public void RemoteHelper_IsBuiltWhereTheLinuxAgentStartsIt()
    {
        Assert.True(File.Exists(GlobalData.PATH_AGENT_REMOTE));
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
