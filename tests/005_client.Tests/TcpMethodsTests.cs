using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using welreTix.client.Helper;
using welreTix.client.Models.RemoteModel;
using welreTix.client.ServiceModels;
using Agent = welreTix.netcore;

namespace welreTix.client.Tests;

public class TcpMethodsTests
{
    [Fact]
    public async Task RemoteRequestFromTheAgentArrivesIntact()
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();

        var received = new TaskCompletionSource<TcpEventClass>();
        EventHandler handler = (sender, e) => received.TrySetResult(sender as TcpEventClass);
        TcpMethods.TcpEvent += handler;
        try
        {
            TcpMethods.TcpListener(port);
            // Another sender resets its connection first (closing with a zero linger time); the listener stays open.
            var reset = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            reset.Connect(IPAddress.Loopback, port);
            reset.LingerState = new LingerOption(true, 0);
            reset.Close();
            await Task.Delay(300);
            // As 013's SendRemoteUser writes it (it sends to the fixed client port), with no SubExtentionText.
            var request = new Agent.Data.TaskEventDto() { UserName = "Anna Bauer", SubExtentionText = null };
            Agent.Listener.TcpMethods.SendMessageTcp(port, JsonConvert.SerializeObject(new Agent.Data.RemoteObjects.TcpEventClass()
            {
                TcpEnum = Agent.Data.RemoteObjects.RemoteEnums.TcpEventEnum.RemoteBackgroundUser,
                Data = JsonConvert.SerializeObject(request)
            }));

            var tcpEvent = await received.Task.WaitAsync(TimeSpan.FromSeconds(30));
            Assert.Equal(TcpEventEnum.RemoteBackgroundUser, tcpEvent.TcpEnum);
            // MainWindow reads the request so.
            var taskEvent = JsonConvert.DeserializeObject<TaskEventDto>(tcpEvent.Data);
            Assert.Equal("Anna Bauer", taskEvent.UserName);
            Assert.Null(taskEvent.SubExtentionText);
        }
        finally
        {
            TcpMethods.TcpEvent -= handler;
        }
    }
}
