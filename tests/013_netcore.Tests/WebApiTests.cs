using Microsoft.Extensions.Logging.Abstractions;
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.WebAPI;
using welreTix.Tests;

/// <summary>
/// 013's REST clients against the backend stand-in (EnviromentState.Test = localhost:23462).
/// </summary>
[Collection("backend")]
public class WebApiTests
{
    private readonly BackendFixture _backend;

    public WebApiTests(BackendFixture backend)
    {
        _backend = backend;
        GlobalData.CurrentEnviroment = EnviromentState.Test;
        GlobalData.DeviceId = Guid.NewGuid();
        HardwareRestClient.CurrentToken = null;
    }

    [Fact]
    public async Task HardwareRestClient_LogsInOffWindows_AndSendsTheHeartbeat()
    {
        var mark = _backend.Mark();
        var client = new HardwareRestClient(NullLogger<object>.Instance);

        Assert.True(await client.SendHeartBeat(new HeadHeartBeatData() { DeviceGuid = GlobalData.DeviceId }));

        var login = Assert.Single(_backend.Received("api/auth/devicetoken", mark));
        Assert.Contains(GlobalData.DeviceId.ToString(), login.Body);
        Assert.Contains(GlobalData.DeviceId.ToString(), Assert.Single(_backend.Received("api/Availability/SetHeartbeatDataRemote", mark)).Body);
    }

    [Fact]
    public async Task HardwareRestClient_RefusedLogin_SendsNoCall_AndTheLicenceStaysRefused()
    {
        var mark = _backend.Mark();
        var client = new HardwareRestClient(NullLogger<object>.Instance);
        _backend.HandJson("api/auth/devicetoken", "{}", 401, once: true);

        Assert.False(await client.SendHeartBeat(new HeadHeartBeatData() { DeviceGuid = GlobalData.DeviceId }));
        Assert.Empty(_backend.Received("api/Availability/SetHeartbeatDataRemote", mark));

        Assert.False(await client.CheckOrSetDeviceLicense());
    }

    [Fact]
    public async Task welretixRestClient_GetDeviceEvents_ReturnsTheEventsServedForThisDevice()
    {
        var mark = _backend.Mark();
        var client = new welretixRestClient(NullLogger<object>.Instance);
        var taskEventId = Guid.NewGuid();
        _backend.Hand("api/TaskEvent/getLastDeviceEventList", new[] { new { TaskEventId = taskEventId, TaskEventSubType = 3 } }, once: true);

        var events = await client.GetDeviceEvents(DateTimeOffset.Now.AddMinutes(-1));

        Assert.Equal(taskEventId, Assert.Single(events).TaskEventId);
        Assert.Contains(GlobalData.DeviceId.ToString(), Assert.Single(_backend.Received("api/auth/deviceforceAsync", mark)).Body);
        Assert.Contains(GlobalData.DeviceId.ToString(), Assert.Single(_backend.Received("api/TaskEvent/getLastDeviceEventList", mark)).Body);
    }

    [Fact]
    public async Task HardwareRestClient_UpdateDeviceSecurityInfoJson_SendsTheWholeJson()
    {
        var mark = _backend.Mark();
        var client = new HardwareRestClient(NullLogger<object>.Instance);
        var json = "{\"Product\":\"Defender & Firewall\",\"Version\":\"4.18+1\"}";

        Assert.True(await client.UpdateDeviceSecurityInfoJson(json));

        var query = Assert.Single(_backend.Received("api/device/UpdateDeviceSecurityInfoJson", mark)).Query;
        Assert.Equal(json, System.Web.HttpUtility.ParseQueryString(query)["json"]);
    }
}
