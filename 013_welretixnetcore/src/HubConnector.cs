/*
 * Keeps one SignalR client connection to the server's development hub for this device. It routes
 * incoming deployment and task events into global queues and sends reports back over the same
 * connection. Start builds the connection, wires the Closed, Reconnected and server-method
 * handlers, then opens it and sends a test call. When the connection closes, Closed starts a
 * background loop that calls Start in restart mode every 30 seconds. IsActive, the outage start
 * time and the _started flag are shared between these paths, and DisposeAsync ends the loop and
 * stops the connection.
 */
using System.Threading.Tasks;
using welreTix.netcore;
using Microsoft.AspNetCore.SignalR.Client;
using welreTix.netcore.Data;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using welreTix.netcore.RequestHelper;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.SignalR;
using welreTix.netcore.Listener;
using welreTix.netcore.Hubs;
using System.Buffers;
using welreTix.netcore.Enum;
using System.Runtime.Intrinsics.X86;
using System.Net.NetworkInformation;

namespace welreTix.netcore.Instance.Hubs.DataConnectors;

public partial class HubConnector : IAsyncDisposable
{
    /// <summary>
    /// Set to 1 while StartEx runs and back to 0 in a finally block, so a start that throws still
    /// lets later attempts through; a Start that finds it at 1 skips starting.
    /// </summary>
    private int _started = 0;
    /// <summary>
    /// Time the current outage was first seen by IsFound; null means no outage is being timed. It
    /// is cleared on Reconnected and in DisposeAsync.
    /// </summary>
    private DateTime? _StartBagingTime;
    /// <summary>
    /// Guards Activate so the network handlers are subscribed once per instance.
    /// </summary>
    private bool _activated;
    public bool IsActive { get; private set; }
    /// <summary>
    /// Supplies the automatic reconnect delays and the Repeat flag that the restart loop checks.
    /// </summary>
    CustomRetryPolicy policy = new CustomRetryPolicy();
    private CancellationTokenSource _cancelationTask = new CancellationTokenSource();
    public HubConnection connection { get; set; }

    /// <summary>
    /// A restart reuses the built connection and only tries while the outage is under four minutes
    /// old; otherwise the connection is built and handlers are registered. Errors are logged, and
    /// the return value, which IsActive takes, is true only when the state ends as Connected.
    /// </summary>
    public async Task<bool> Start(bool isRestarting = false)
    {
        var _cancelationTask = new CancellationTokenSource();
        try
        {
            if (isRestarting)
            {
                // Only a fully disconnected connection is restarted; while it is Connected,
                // Connecting or Reconnecting, this call just reports the current state.
                if (connection.State == HubConnectionState.Disconnected)
                {
                    if (_started == 0)
                    {
                        //Something serious happened
                        if (IsFound())
                        {
                            _started = 1;
                            try
                            {
                                await StartEx();
                            }
                            finally
                            {
                                _started = 0;
                            }
                        }
                    }
                }
            }
            else
            {
                // The first start builds a fresh connection: WebSockets only, a token fetched from
                // the hardware REST client whenever a connection is made, the device id in the
                // X-WS-Id header, and SignalR transport logs at Trace forwarded to the global
                // logger.
                connection = new HubConnectionBuilder() //new
                                                        .AddJsonProtocol()
                                                        .WithUrl($"{GlobalData.sAppUrl}hubs/development", options =>
                                                        {
                                                            options.AccessTokenProvider = () => Task.FromResult(GlobalData.hardwareRestClient.GetTokenString().Result);
                                                            options.Headers.Add("X-WS-Id", GlobalData.DeviceId.ToString());
                                                            options.Transports = HttpTransportType.WebSockets;
                                                        })
                                                        .ConfigureLogging(logging =>
                                                        {
                                                            logging.ClearProviders();
                                                            logging.AddProvider(new ForwardingLoggerProvider(GlobalData.logger));
                                                            logging.AddFilter("Microsoft.AspNetCore.SignalR", LogLevel.Trace);
                                                            logging.AddFilter("Microsoft.AspNetCore.Http.Connections", LogLevel.Trace);
                                                        })
                                                .WithAutomaticReconnect(policy.RetryDelays)
                                                .Build();

                // InitHub sets ServerTimeout to 60 seconds, and the next line replaces that with
                // 90, so swapping these two lines changes the timeout.
                InitHub(connection);
                connection.ServerTimeout = TimeSpan.FromSeconds(90);
                if (connection.State == HubConnectionState.Disconnected)
                {
                    if (_started == 0)
                    {
                        _started = 1;
                        try
                        {
                            await StartEx();
                        }
                        finally
                        {
                            _started = 0;
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            GlobalData.logger.LogError("connection start failed " + e.Message);
        }
        // Runs after both paths and after a caught error; a null connection, as in a restart
        // before any build, yields false.
        return IsActive = connection != null && connection.State == HubConnectionState.Connected;
    }

    /// <summary>
    /// Example: the first call at time T stores T and returns true, and a call at T+3 minutes also
    /// returns true. At T+5 minutes, T is more than four minutes back, so it returns false until
    /// Reconnected or DisposeAsync clears the stored time.
    /// </summary>
    private bool IsFound()
    {
        if (_StartBagingTime.HasValue)
        {
            if (DateTime.UtcNow.AddMinutes(-4) > _StartBagingTime)
            {
                return false;
            }
            return true;
        }
        _StartBagingTime = DateTime.UtcNow;
        return true;
    }

    /// <summary>
    /// Starts the connection, then sends the test call over it.
    /// </summary>
    private async Task StartEx()
    {
        await connection.StartAsync();
        await connection.SendAsync("TestWrapper");
    }

    private bool IsAccepted(HubConnectionState state)
    {
        return (state == HubConnectionState.Connected || state == HubConnectionState.Disconnected);
    }

    private void InitHub(HubConnection connection)
    {
        InitEvents(connection);
        InitOn(connection);
    }

    private void InitEvents(HubConnection connection)
    {
        // Configure timeouts explicitly
        connection.HandshakeTimeout = TimeSpan.FromSeconds(30);
        connection.KeepAliveInterval = TimeSpan.FromSeconds(15);
        connection.ServerTimeout = TimeSpan.FromSeconds(60);
        InitRisingEvents(connection);
    }

    private void InitRisingEvents(HubConnection connection)
    {
        connection.Closed += Connection_Closed;
        connection.Reconnected += Connection_Reconnected;
    }

    /// <summary>
    /// Runs after the built-in automatic reconnect succeeds. It resets outage timing first; then,
    /// only if IsActive is still true, it re-enables both receiver kinds and raises the Reconnected
    /// flags.
    /// </summary>
    private async Task Connection_Reconnected(string arg)
    {
        _StartBagingTime = null;
        if (!IsActive)
            return;
        GlobalData.ReceiverFlag = HubInitState.All;
        if (!string.IsNullOrEmpty(arg))
        {
            GlobalData.logger.LogError("Restarted" + arg);
        }
        GlobalData.logger.LogError("Restarted");
        // Both flags are set only when both were false, so a state where one is still raised is
        // left unchanged.
        if (connection.State == HubConnectionState.Connected && GlobalData.Reconnected[0] == false && GlobalData.Reconnected[1] == false)
            GlobalData.Reconnected = new bool[2] { true, true };
    }

    /// <summary>
    /// The restart loop runs on the thread pool so this handler returns at once instead of waiting
    /// through the 30-second delays.
    /// </summary>
    private async Task Connection_Closed(Exception? arg)
    {
        GlobalData.logger.LogError("connection closed tryRestart " + arg?.ToString());
        IsActive = false;
        _ = Task.Run(async () => await Restart());
    }

    /// <summary>
    /// Tries every 30 seconds until a start succeeds or the connector is disposed; with no time
    /// limit, it keeps looping after IsFound starts refusing.
    /// </summary>
    private async Task Restart()
    {
        while (!IsActive)
        {
            await Task.Delay(30000);
            // Checked after each delay, so DisposeAsync ends the loop only once the current delay
            // has passed.
            if (!policy.Repeat)
                return;
            await Restarted();
        }
    }

    private async Task Restarted()
    {
        // Start writes IsActive itself; assigning its result here keeps the loop condition in
        // Restart tied to this attempt.
        IsActive = await Start(isRestarting: true);
        if (!IsActive)
        {
            GlobalData.logger.LogError("connection cant restarted");
        }
        else
        {
            GlobalData.logger.LogDebug("connection can restarted");
        }
    }

    private void InitOn(HubConnection connection)
    {
        // Deployment messages are dropped while ReceiverFlag is WithTask, and task-event messages
        // while it is WithDeployment; any other value, such as All set on reconnect, lets both
        // through.
        connection.On<List<Guid>>("CancelDeployments", new Func<List<Guid>, Task>(
           async (id) =>
           {
               if (GlobalData.ReceiverFlag != HubInitState.WithTask)
               {
                   GlobalData.logger.LogInformation("log received canceldeployment" + id.Count);
                   await GlobalData.DeploymentQueue.CancelDeploymentTask(id);
               }
           }));
        connection.On<List<DeploymentMappingDto>>("ReceiveNewDeployments", new Func<List<DeploymentMappingDto>, Task>(
            async (deployments) =>
            {
                if (GlobalData.ReceiverFlag != HubInitState.WithTask)
                {
                    GlobalData.logger.LogInformation("log received " + deployments.Count);
                    // Deployments are queued sorted by Index and then by DeploymentTimeStamp; for
                    // example, indexes 2, 1, 1 become 1, 1, 2, with the two 1s in time order.
                    await GlobalData.DeploymentQueue.AddDeployments(deployments.OrderBy(y => y.Index).ThenBy(y => y.DeploymentTimeStamp).ToList());
                }
            }));
        connection.On<TaskEventDto, Guid>("SendTaskEventInterim", new Action<TaskEventDto, Guid>(
          (task, userId) =>
          {
              if (GlobalData.ReceiverFlag != HubInitState.WithDeployment)
              {
                  GlobalData.logger.LogError("event comes to hub " + ((welreTix.netcore.Enum.DeviceTaskEventSubType)task.TaskEventSubType).ToString());
                  GlobalData.Taskqueue.AddQueue(task, userId);
              }
          }));
        connection.On<List<TaskEventDto>>("ReceiveEvents", new Action<List<TaskEventDto>>(
            (events) =>
            {
                if (GlobalData.ReceiverFlag != HubInitState.WithDeployment)
                {
                    for (int j = 0; j < events.Count; j++)
                    {
                        GlobalData.logger.LogError("event comes " + ((welreTix.netcore.Enum.DeviceTaskEventSubType)events[j].TaskEventSubType).ToString());

                        // Each event is queued with its own UserId, while ReceiveEvent below pairs
                        // its event with the appId argument instead.
                        GlobalData.Taskqueue.AddQueue(events[j], events[j].UserId); // don't wait
                    }
                }
            }));
        connection.On<Guid, TaskEventDto>("ReceiveEvent", new Action<Guid, TaskEventDto>(
         (appId, task) =>
         {
             if (GlobalData.ReceiverFlag != HubInitState.WithDeployment)
             {
                 GlobalData.logger.LogError("event comes to hub " + ((welreTix.netcore.Enum.DeviceTaskEventSubType)task.TaskEventSubType).ToString());

                 GlobalData.Taskqueue.AddQueue(task, appId); // don't wait
             }
         }));
    }

    /// <summary>
    /// These send methods invoke server methods without waiting for a result. They need a
    /// connection built by Start, and SendAsync fails when that connection is not connected.
    /// </summary>
    public async Task AddReports(List<ReportDto> reps)
    {
        await connection.SendAsync("SendNewReports", reps);
    }

    internal async Task SendSoftwareReports(List<SoftwareDataDto> softwares)
    {
        await connection.SendAsync("SendSoftwareReports", softwares);
    }

    internal async Task SendDevicePowerReport(DevicePowerReportDto report)
    {
        await connection.SendAsync("SendDevicePowerReport", report);
    }

    internal async Task AddTaskResponse(TaskEventCreationModel creationModel, Guid deviceID)
    {
        await connection.SendAsync("ReceiveTaskEvent", creationModel, deviceID);
    }

    /// <summary>
    /// Stops retries from the policy and the restart loop, and clears the outage start before
    /// stopping the connection.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        policy.Repeat = false;
        _StartBagingTime = default;

        await connection.StopAsync();
    }



    /// <summary>
    /// Subscribes the logging-only handlers to the process-wide NetworkChange events.
    /// </summary>
    internal void Activate()
    {
        if(!_activated)
        {
            _activated = true;
            NetworkChange.NetworkAvailabilityChanged += availabilityHandler;
            NetworkChange.NetworkAddressChanged += addressHandler;
        }
    }



    /// <summary>
    /// Kept as field delegates so Activate can subscribe them by reference; they only log.
    /// </summary>
    NetworkAvailabilityChangedEventHandler availabilityHandler = (_, e) =>
    {
        GlobalData.logger.LogError("Hub Local network availability changed: {Available}", e.IsAvailable);
    };

   NetworkAddressChangedEventHandler addressHandler = (_, _) =>
    {
        GlobalData.logger.LogWarning("Hub Local network addresses changed. Check adapter or VPN changes.");
    };
}
