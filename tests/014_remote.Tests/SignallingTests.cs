using System.Diagnostics;
using System.Text;
using welreTix.RemoteHelper.Classes.SignalClasses;
using welreTix.RemoteHelper.Classes.SignalInterAction;
using welreTix.RemoteHelper.Enums;
using welreTix.signalling;

namespace welreTix.Tests.Remote;

public class SignallingTests
{
    static SignallingTests()
    {
        // The device's ids, which the helper and the signalling stand-in read next to themselves.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "SoftwareServiceClient"),
            "MandantGuid=3f1c5a0e-0000-4000-8000-000000000001\nCustomerGuid=3f1c5a0e-0000-4000-8000-000000000002\nResellerGuid=3f1c5a0e-0000-4000-8000-000000000003\n");
    }

    [Fact]
    public async Task StartedAs013StartsIt_AnswersThePeerWithItsRoom_UnderTheNameTheAgentWatches_AndEndsWhenThePeerCloses()
    {
        using var peer = new LocalPeer();
        Guid deviceId = Guid.NewGuid(), ticketId = Guid.NewGuid();
        // 013 RemoteController on Linux for a RemoteStarted event: every key with two dashes, url and
        // port from the room, LinuxCommand's console flag after an empty argument.
        string dll = Path.Combine(AppContext.BaseDirectory, "welreTix.remote.dll");
        string args = $"\"{dll}\" --deviceId {deviceId} --ticketId {ticketId} --wkm 0 --userId {Guid.NewGuid()} --isReconnect False "
            + $"--url 127.0.0.1 --session NtAdmin --transfer False --port {peer.Port} \"\" --isconsole true";
        using Process helper = Process.Start(new ProcessStartInfo("dotnet", args) { UseShellExecute = false, RedirectStandardOutput = true });
        try
        {
            byte[] room = await peer.AcceptAsync().WaitAsync(TimeSpan.FromSeconds(30));

            Assert.Equal(deviceId, new Guid(room.AsSpan(0, 16)));
            Assert.Equal(ticketId, new Guid(room.AsSpan(16, 16)));
            Assert.Equal((int)SessionsEnum.NtAdmin, BitConverter.ToInt32(room, 32));
            // The agent's watchdog and end event find the helper by this part of its process name.
            Assert.Contains(Process.GetProcesses(), y => y.Id == helper.Id && y.ProcessName.Contains("welreTix.remote"));

            await Task.Delay(500);
            await peer.SendAsync(Encoding.UTF8.GetBytes("bye"), 8);
            Assert.True(helper.WaitForExit(20000));
            Assert.Equal(0, helper.ExitCode);
        }
        finally
        {
            if (!helper.HasExited) helper.Kill();
        }
    }

    [Fact]
    public async Task InSession_EveryFramedMessageArrives_AndTheAnswerReachesThePeer()
    {
        using var peer = new LocalPeer();
        var signal = new LocalSignal("127.0.0.1", peer.Port, Guid.NewGuid());
        var received = new List<string>();
        signal.Received += async (s, e) =>
        {
            received.Add(Encoding.UTF8.GetString(e.Data));
            await signal.Send(Encoding.UTF8.GetBytes("re:" + Encoding.UTF8.GetString(e.Data)));
        };
        Task<bool?> init = signal.Init("127.0.0.1", new Room { DeviceId = Guid.NewGuid(), TicketId = Guid.NewGuid() }, SessionsEnum.Background);
        await peer.AcceptAsync().WaitAsync(TimeSpan.FromSeconds(30));
        Assert.True(await init.WaitAsync(TimeSpan.FromSeconds(10)));

        // Framed as LocalSignal.Send frames: total length (with these 4 bytes), little-endian.
        foreach (string message in new[] { "first", "second" })
        {
            byte[] payload = Encoding.UTF8.GetBytes(message);
            await peer.SendAsync(BitConverter.GetBytes(payload.Length + 4).Concat(payload).ToArray());
            byte[] answer = await peer.ReceiveAsync();
            Assert.Equal(answer.Length, BitConverter.ToInt32(answer, 0));
            Assert.Equal("re:" + message, Encoding.UTF8.GetString(answer, 4, answer.Length - 4));
        }
        Assert.Equal(new[] { "first", "second" }, received);
        await signal.Stop("end");
    }
}
