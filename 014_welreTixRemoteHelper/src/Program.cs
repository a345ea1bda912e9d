using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using welreTix.RemoteHelper.Classes.SignalClasses;
using welreTix.RemoteHelper.Classes.SignalInterAction;
using welreTix.RemoteHelper.Enums;
using welreTix.RemoteHelper.Helper.Tcp;
using welreTix.RemoteHelper.Interfasces;

namespace welreTix.RemoteHelper;

/// <summary>
/// Started by the agent (013 RemoteController / RDPServiceController) as
/// welreTix.remote -deviceId G -ticketId G -wkm N -userId G -isReconnect B -url U -session S -port P -transfer B ...
/// (on Linux every key has a second dash). The session runs through LocalSignal to ws://url:port/;
/// WebSocketSignal is a placeholder that connects nothing.
/// </summary>
public class Program
{
    /// <summary>
    /// Port of the local TCP channel the agent sends session events to (AppInstance's first port).
    /// </summary>
    private const int TcpPort = 1003;

    public static async Task<int> Main(string[] args)
    {
        if (OperatingSystem.IsLinux())
        {
            // Started as "dotnet welreTix.remote.dll" the process is called dotnet; the agent watches
            // and ends it by this name (PR_SET_NAME).
            Marshalled.LinuxMarshalled.LibC.prctl(15, "welreTix.remote");
        }
        Dictionary<string, string> arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            arguments[args[i].TrimStart('-')] = args[i + 1];
        }

        Room room = new Room { DeviceId = Guid.Parse(arguments["deviceId"]), TicketId = Guid.Parse(arguments["ticketId"]) };
        SessionsEnum session = System.Enum.Parse<SessionsEnum>(arguments["session"], true);
        string url = arguments["url"];
        ISocket signal = new LocalSignal(url, int.Parse(arguments["port"]), room.DeviceId);

        TaskCompletionSource ended = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        signal.Stoped += (s, e) => ended.TrySetResult();
        TcpEvents.EndSessionHandle += (s, e) => ended.TrySetResult();
        TcpEvents.EndBackGroundSessionHandle += (s, e) => ended.TrySetResult();
        new Thread(() => new TcpMethods().TcpListener(TcpPort)) { IsBackground = true }.Start();

        if (await signal.Init(url, room, session) != true)
        {
            Console.WriteLine("signalling not connected");
            return 1;
        }

        SenderTask senderTask = new SenderTask();
        using CancellationTokenSource reporting = new CancellationTokenSource();
        Task report = Task.Run(async () =>
        {
            while (!reporting.IsCancellationRequested)
            {
                await Task.Delay(1000);
                byte[] interval = senderTask.GetIntervalData().ToArray();
                if (interval.Length > 0)
                {
                    await signal.Send(interval);
                }
            }
        });

        await ended.Task;
        reporting.Cancel();
        await signal.Stop("ended");
        return 0;
    }
}
