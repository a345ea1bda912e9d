using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;
using welreTix.netcore.Instance.Hubs.DataConnectors;
using welreTix.netcore.Instance.SocketInstance.SocketClient;
using welreTix.netcore.Instance.SocketInstance.SocketClient.Commands;
using welreTix.netcore.Instance.SocketInstance.SocketClient.HandshakeVarification;
using welreTix.netcore.Listener;
using welreTix.netcore.SocketInstance;
using welreTix.netcore.WebAPI;
using welreTix.Tests;

/// <summary>
/// The agent's links: the development hub of the backend stand-in, the local TCP channel of the
/// helpers, and the socket link to a gateway.
/// </summary>
[Collection("backend")]
public class SocketTests
{
    private readonly BackendFixture _backend;

    public SocketTests(BackendFixture backend)
    {
        _backend = backend;
        GlobalData.CurrentEnviroment = EnviromentState.Test;
        GlobalData.DeviceId = Guid.NewGuid();
        GlobalData.ResellerId = Guid.NewGuid();
        GlobalData.MandantId = Guid.NewGuid();
        GlobalData.CustomerId = Guid.NewGuid();
        GlobalData.logger = NullLogger<object>.Instance;
        HardwareRestClient.CurrentToken = null;
        GlobalData.hardwareRestClient = new HardwareRestClient(NullLogger<object>.Instance);
    }

    [Fact]
    public async Task Hub_ConnectsToTheDevelopmentHub_AndQueuesTheEventTheBackendPushes()
    {
        var mark = _backend.Mark();
        HardwareRestClient.CurrentToken = new AuthResponse { Token = "expired", Expiration = DateTime.UtcNow.AddMinutes(-1) };
        var hub = new HubConnector();
        Assert.True(await hub.Start(false));
        Assert.NotEmpty(_backend.WaitReceived("hubs/development/TestWrapper", mark));
        Assert.NotEmpty(_backend.Received("api/auth/devicetoken", mark));
        GlobalData.Taskqueue.Dequeue();

        var taskEventId = Guid.NewGuid();
        var appId = Guid.NewGuid();
        Assert.True(_backend.Push("hubs/development", "ReceiveEvent", appId, new { TaskEventId = taskEventId, TaskEventSubType = 3 }) > 0);

        var queued = new List<TaskQueueElement>();
        for (int i = 0; i < 100 && queued.Count == 0; i++)
        {
            await Task.Delay(100);
            queued.AddRange(GlobalData.Taskqueue.Dequeue());
        }
        var element = Assert.Single(queued);
        Assert.Equal(taskEventId, element.Event.TaskEventId);
        Assert.Equal(appId, element.DeviceID);

        // Disposing stops the connection, which raises Closed; nothing may start it again.
        await hub.DisposeAsync();
        await Task.Delay(35000);
        var state = hub.connection.State;
        await hub.connection.DisposeAsync();
        Assert.Equal(HubConnectionState.Disconnected, state);
    }

    [Fact]
    public async Task Hub_ReconnectingAfterADrop_RaisesTheReconnectFlags()
    {
        var flag = GlobalData.ReceiverFlag;
        GlobalData.Reconnected = new bool[2];
        var hub = new HubConnector();
        try
        {
            Assert.True(await hub.StartHeardAsync(_backend));
            _backend.DropConnection("hubs/development", hub.connection.ConnectionId);
            for (int i = 0; i < 300 && !GlobalData.Reconnected[1]; i++)
                await Task.Delay(100);

            Assert.Equal(new[] { true, true }, GlobalData.Reconnected);
            Assert.Equal(HubInitState.All, GlobalData.ReceiverFlag);
        }
        finally
        {
            GlobalData.ReceiverFlag = flag;
            GlobalData.Reconnected = new bool[2];
            await hub.EndAsync();
        }
    }

    [Fact]
    public async Task Hub_RestartAfterAFailedTry_ConnectsOnceTheBackendAnswersAgain()
    {
        var hub = new HubConnector();
        hub.connection = new HubConnectionBuilder().WithUrl($"http://127.0.0.1:{FreePort()}/hubs/development").Build();
        Assert.False(await hub.Start(isRestarting: true));

        hub.connection = new HubConnectionBuilder().WithUrl(BackendFixture.Url + "hubs/development").Build();
        Assert.True(await hub.Start(isRestarting: true));
        await hub.EndAsync();
    }

    [Fact]
    public async Task TcpListener_HandsTheRebootHelpersAnswerOn()
    {
        int port = FreePort();
        GlobalData.RebootWindowResult = null;
        new Thread(() => new TcpMethods().TcpListener(port)) { IsBackground = true }.Start();
        var message = JsonConvert.SerializeObject(new TcpEventClass() { TcpEnum = TcpEventEnum.RebootWindow, Data = "REBOOTCANCELED" });

        for (int i = 0; i < 50 && TcpMethods.SendMessageTcp(port, message).Key != welreTix.netcore.Enum.TcpEnum.Ok; i++)
            await Task.Delay(100);
        for (int i = 0; i < 50 && GlobalData.RebootWindowResult == null; i++)
            await Task.Delay(100);

        Assert.Equal("REBOOTCANCELED", GlobalData.RebootWindowResult);
    }

    [Fact]
    public async Task SocketClient_LogsOnToTheGateway_GetsTheTaskTheGatewaySends_AndHandsInReports()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var gateway = new ConnectionsClass();
        var accepted = Task.Run(async () => await gateway.StartReceive(await listener.AcceptSocketAsync(), false));
        GlobalData.AlternativeIps = new List<string> { "127.0.0.1" };
        var client = new SocketClients();
        byte[] received = null;
        client.GotNewTaskLocal += (sender, args) => received = (byte[])sender;

        Assert.True(await client.Init(port));
        Assert.True(await accepted);
        var channel = Assert.Single(gateway.Sockets);
        Assert.Equal(CommandsType.Standart, channel.Type);

        var task = new TaskEventDto() { TaskEventId = Guid.NewGuid() };
        Assert.True(await channel.SendObject(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(task)), 4));
        for (int i = 0; i < 50 && received == null; i++)
            await Task.Delay(100);

        Assert.NotNull(received);
        Assert.Equal(task.TaskEventId, JsonConvert.DeserializeObject<TaskEventDto>(Encoding.UTF8.GetString(received)).TaskEventId);

        Assert.True(await client.InsertNewReports(new List<ReportDto>() { new ReportDto() }, CancellationToken.None));
        Assert.Single(((StandartSocketCommand)channel).Reports);
        listener.Stop();
    }

    [Fact]
    public async Task AppChannel_ThatTheDeviceCloses_EndsOnTheGateway()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var gateway = new ConnectionsClass();
        var ended = new TaskCompletionSource<CommandsType>(TaskCreationOptions.RunContinuationsAsynchronously);
        gateway.End += (sender, args) => ended.TrySetResult(args.Type);
        var accepted = Task.Run(async () => await gateway.StartReceive(await listener.AcceptSocketAsync(), false));
        using var device = new ClientWebSocket();
        await device.ConnectAsync(new Uri("ws://127.0.0.1:" + port), CancellationToken.None);
        var key = BitConverter.ToString(SHA512.HashData(Encoding.UTF8.GetBytes(GlobalData.MandantId.ToString() + GlobalData.CustomerId.ToString() + GlobalData.ResellerId.ToString()))).Replace("-", "");
        await device.SendAsync(AuthHeader.CreateHandshake("127.0.0.1", "127.0.0.1", CommandsType.App.ToString(), GlobalData.DeviceId, key), WebSocketMessageType.Text, true, CancellationToken.None);

        Assert.True(await accepted);
        await device.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);

        Assert.Equal(CommandsType.App, await ended.Task.WaitAsync(TimeSpan.FromSeconds(30)));
        listener.Stop();
    }

    [Fact]
    public void Ping_ToTheGateway_CarriesTheBuiltHeader()
    {
        var ownId = Guid.NewGuid();

        var header = Encoding.UTF8.GetString(AuthHeader.CreatePing("10.0.0.2", "10.0.0.1", GlobalData.DeviceId, ownId, "ping", "event", "message"));

        Assert.StartsWith("GET / m4aremote HTTP / 1.1\r\nConnection: Upgrade\r\n", header);
        Assert.EndsWith($"\r\nSec-WebSocket-Key: {GlobalData.DeviceId}\r\nSec-WebSocket-Key1: {ownId}\r\nSec-WebSocket-Key2: event\r\nSec-WebSocket-Key3: message\r\nOrigin: 10.0.0.2\r\nSec-WebSocket-Protocol: ping\r\nSec-WebSocket-Location: 10.0.0.1\r\n", header);

        // The gateway's pong comes back in the same form and is read back.
        var pong = AuthHeader.ParsePingPong(AuthHeader.CreatePing("10.0.0.2", "10.0.0.1", GlobalData.DeviceId, ownId, "pong"));
        Assert.Equal("pong", pong?.Session);
        var pongWithError = AuthHeader.ParsePingPong(AuthHeader.CreatePing("10.0.0.2", "10.0.0.1", GlobalData.DeviceId, ownId, "pong", "event", "message"));
        Assert.Equal("message", pongWithError?.ErrorMessage);
    }

    [Fact]
    public async Task Mediator_GetRoomWithTheUrlOfAnotherServer_GivesThatServersRoom()
    {
        GlobalData.remoteRestClient = new RemoteRestClient(NullLogger<object>.Instance);
        _backend.Hand("other/api/remote/GetRoom", new { Url = "other" });
        var mediator = new ConnectionsMediator(NullLogger<ConnectionsMediator>.Instance, CancellationToken.None, 0);

        var room = await mediator.GetRoom(new GetRoom() { DeviceId = GlobalData.DeviceId, TicketId = Guid.NewGuid() }, BackendFixture.Url + "other/");

        Assert.Equal("other", room?.Url);
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
