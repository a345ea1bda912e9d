using System.Net;
using System.Net.Sockets;
using welreTix.client.Helper;
using welreTix.client.Models.RemoteModel;

namespace welreTix.client.Tests;

public class TcpMethodsTests
{
    [Fact]
    public async Task AgentEventSentToTheListenerIsRaisedAsTcpEvent()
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
            Assert.True(TcpMethods.SendMessageTcp(port, TcpMethods.ConvertToJson(new TcpEventClass() { TcpEnum = TcpEventEnum.HideTrayIcon, Data = "True" })));

            var tcpEvent = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // The listener upper-cases what it receives, as MainWindow's "TRUE"/"FALSE" checks expect.
            Assert.Equal(TcpEventEnum.HideTrayIcon, tcpEvent.TcpEnum);
            Assert.Equal("TRUE", tcpEvent.Data);
        }
        finally
        {
            TcpMethods.TcpEvent -= handler;
        }
    }
}
