using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;
using welreTix.netcore.Enum;
using welreTix.netcore.Events;
using welreTix.netcore.Instance;
using welreTix.netcore.Listener;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.WebAPI;
using welreTix.Tests;

/// <summary>
/// DeviceTaskEvents_Core fetches the device events the backend stand-in serves (REST lookup) and
/// hands each kind to its handler: state posted back, last lookup written, message on the local
/// channel.
/// </summary>
[Collection("backend")]
public class EventTests
{
    private const string EventsRoute = "api/TaskEvent/getLastDeviceEventList";
    private const string PostRoute = "api/TaskEvent/addDeviceEvent";
    private readonly BackendFixture _backend;
    private readonly string _lookupFile = Path.Combine(Path.GetTempPath(), "welreTix.lastlookup." + Guid.NewGuid().ToString("N"));

    public EventTests(BackendFixture backend)
    {
        _backend = backend;
        GlobalData.CurrentEnviroment = EnviromentState.Test;
        GlobalData.DeviceId = Guid.NewGuid();
        GlobalData.logger = NullLogger<object>.Instance;
        GlobalData.ReceiverFlag = HubInitState.None;
        GlobalData.PATH_AGENT_LASTLOOKUP = _lookupFile;
        GlobalData.RemoteController = null;
        HardwareRestClient.CurrentToken = null;
        GlobalData.welretixRestClient = new welretixRestClient(NullLogger<object>.Instance);
        GlobalData.hardwareRestClient = new HardwareRestClient(NullLogger<object>.Instance);
        GlobalData.Connection = new ConnectionsMediator(NullLogger<ConnectionsMediator>.Instance, CancellationToken.None, 0);
    }

    private void Serve(DeviceTaskEventSubType kind, DateTimeOffset created, string text = null) =>
        _backend.Hand(EventsRoute, new[] { new { TaskEventId = Guid.NewGuid(), RefTaskId = Guid.NewGuid(), TaskEventSubType = (int)kind, Creationdate = created, SubExtentionText = text, UserName = "tester" } }, once: true);

    private List<int> PostedKinds(long mark) =>
        _backend.Received(PostRoute, mark).Select(y => JObject.Parse(y.Body)["TaskEventSubType"].Value<int>()).ToList();

    [Fact]
    public async Task RemoteRequest_PostsStarted_AndWritesTheLastLookup()
    {
        var mark = _backend.Mark();
        var created = DateTimeOffset.Now.AddSeconds(-5);
        Serve(DeviceTaskEventSubType.RequestRemoteAccess, created);

        await new DeviceTaskEvents_Core(NullLogger<DeviceTaskEvents_Core>.Instance).CheckForDeviceEvents();

        Assert.Equal(new[] { (int)DeviceTaskEventSubType.RequestRemoteAccessStarted }, PostedKinds(mark));
        Assert.Equal(created.AddMilliseconds(300).ToUnixTimeMilliseconds().ToString(), File.ReadAllText(_lookupFile));
        File.Delete(_lookupFile);
    }

    [Fact]
    public async Task ResetDeployment_CancelsTheCurrentDeployment_AndPostsNothing()
    {
        var mark = _backend.Mark();
        GlobalData.CancelCurrentDeployment = false;
        Serve(DeviceTaskEventSubType.ResetDeployment, DateTimeOffset.Now);

        await new DeviceTaskEvents_Core(NullLogger<DeviceTaskEvents_Core>.Instance).CheckForDeviceEvents();

        Assert.True(GlobalData.CancelCurrentDeployment);
        Assert.Empty(PostedKinds(mark));
        File.Delete(_lookupFile);
    }

    [Fact]
    public async Task RemoteKvmStop_ReleasesAControllerThatNeverStartedASession()
    {
        var mark = _backend.Mark();
        GlobalData.RemoteController = new RemoteController();
        Serve(DeviceTaskEventSubType.RemoteKVMStopped, DateTimeOffset.Now);

        await new DeviceTaskEvents_Core(NullLogger<DeviceTaskEvents_Core>.Instance).CheckForDeviceEvents();

        Assert.Null(GlobalData.RemoteController);
        Assert.NotEmpty(_backend.WaitReceived("api/device/UpdateDeviceRemoteUserName", mark));
        File.Delete(_lookupFile);
    }

    [Fact]
    public async Task Message_GoesToTheTrayClient_OnTheLocalChannel()
    {
        var client = new TcpListener(IPAddress.Loopback, TcpMethods.ClientPort);
        client.Start();
        try
        {
            Serve(DeviceTaskEventSubType.MessageSend, DateTimeOffset.Now, "hello");

            await new DeviceTaskEvents_Core(NullLogger<DeviceTaskEvents_Core>.Instance).CheckForDeviceEvents();

            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            using var connection = await client.AcceptTcpClientAsync(cts.Token);
            var message = JsonConvert.DeserializeObject<TcpEventClass>(await new StreamReader(connection.GetStream(), Encoding.ASCII).ReadToEndAsync());
            Assert.Equal(TcpEventEnum.TaskEvent, message.TcpEnum);
            Assert.Equal("hello", JsonConvert.DeserializeObject<TaskEventDto>(message.Data).SubExtentionText);
        }
        finally
        {
            client.Stop();
            File.Delete(_lookupFile);
        }
    }
}
