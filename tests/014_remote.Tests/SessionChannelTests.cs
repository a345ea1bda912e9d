using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using welreTix.RemoteHelper;
using welreTix.RemoteHelper.Classes.SignalClasses;
using welreTix.RemoteHelper.Enums;
using welreTix.RemoteHelper.Helper.Tcp;

namespace welreTix.Tests.Remote;

public class SessionChannelTests
{
    [Fact]
    public async Task TcpChannel_EndRoomFromTheAgent_EndsTheSession()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var ended = new TaskCompletionSource();
        TcpEvents.EndSessionHandle += (s, e) => ended.TrySetResult();
        new Thread(() => new TcpMethods().TcpListener(port)) { IsBackground = true }.Start();
        await Task.Delay(300);
        // Another sender resets its connection first (closing with a zero linger time); the channel stays open.
        var reset = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        reset.Connect(IPAddress.Loopback, port);
        reset.LingerState = new LingerOption(true, 0);
        reset.Close();
        await Task.Delay(300);

        string message = JsonConvert.SerializeObject(new TcpEventClass { TcpEnum = TcpEventEnum.EndRoom, Data = null });
        Assert.Equal(TcpEnum.Ok, TcpMethods.SendMessageTcp(port, message));

        await ended.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void SenderTask_IntervalData_IsCountsInLittleEndian_AndStartsOverAfterRead()
    {
        var task = new SenderTask();
        task.AddNewImage(1000);
        task.AddNewImage(1000);
        task.AddNewImage(1000);
        task.AddNewFileChunk(500);

        Assert.Equal(new byte[] { 3, 0, 0, 0, 0xB8, 0x0B, 0, 0, 0xF4, 0x01, 0, 0 }, task.GetIntervalData().ToArray());
        Assert.Equal(0, task.GetIntervalData().Length);
    }
}
