/*
 * Collects SNMP agents that answer broadcast discovery sent to port 161, and records for each
 * responding address which discovery phase saw it. RecognizerInit subscribes to the discoverer's
 * AgentFound event, whose handler only enqueues address and variable pairs under a lock. A
 * background loop moves these pairs into the services map until the number of distinct addresses
 * reaches the request count or its token is cancelled. Discovery starts with V2U and V3. If the
 * first wait of 10 seconds per request runs out, the code switches _isTwo off, starts V1 discovery
 * and waits again before stopping the loop and unsubscribing.
 */
using welreTix.netcore.Controller.Recognizer.SNMP;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Messaging;

namespace welreTix.netcore.DeviceInfo.Reports
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Threading.Tasks;

    internal class ServiceRequester
{
    /// <summary>
    /// While true, answers are recorded in slot 1 of an address's flags; after the V1 fallback sets
    /// it false, they go to slot 0.
    /// </summary>
    private bool _isTwo = true;
    Discoverer discoverer = new Discoverer();
    Queue<KeyValuePair<IPAddress, Variable>> valuePairs = new Queue<KeyValuePair<IPAddress, Variable>>();
    /// <summary>
    /// Maps each responding address to three flags: index 0 for answers after the fallback, 1 for
    /// answers before it, and 2 for events that carried a null variable. Count is the number of
    /// distinct addresses compared against the request count.
    /// </summary>
    Dictionary<IPAddress, bool[]> services = new();
    public async Task RecognizerInit(ServiceRequest[] service)
    {
        discoverer.AgentFound += Discoverer_AgentFound;
        var cancellationTokenSource = new CancellationTokenSource();
        var srcsource = new CancellationTokenSource();
        // Each wait lasts 10 seconds per request; for example, 3 requests give 30 seconds.
        srcsource.CancelAfter(new TimeSpan(0, 0, service.Length * 10));
        var checksnmpserviceValue = Task.Factory.StartNew(
            async () =>
            {
                while (services.Count < service.Length && !cancellationTokenSource.Token.IsCancellationRequested)
                {
                    if (valuePairs.Count > 0)
                    {
                        KeyValuePair<IPAddress, Variable> valuePair;
                        bool dequeued;
                        lock (valuePairs)
                        {
                            dequeued = valuePairs.TryDequeue(out valuePair);
                        }
                        if (dequeued)
                        {
                            // Example: an event with a variable that arrives before the fallback
                            // sets services[address][1]; the same address answering after the
                            // fallback also sets [0].
                            int value = valuePair.Value is null ? 2 : _isTwo ? 1 : 0;
                            if (services.ContainsKey(valuePair.Key))
                            {
                                services[valuePair.Key][value] = true;
                            }
                            else
                            {
                                services.Add(valuePair.Key, new bool[] { false, false, false });
                                services[valuePair.Key][value] = true;
                            }
                            // Skips the 10 ms delay, so queued events are drained back to back.
                            continue;
                        }
                    }
                    await Task.Delay(10);
                }
            },
            cancellationTokenSource.Token);
        Task.Factory.StartNew(
            async () =>
            {
                await discoverer.DiscoverAsync(VersionCode.V2U, new IPEndPoint(IPAddress.Broadcast, 161),new OctetString("public"),15000);
            }); 
        Task.Factory.StartNew(
            async () =>
            {
                await discoverer.DiscoverAsync(VersionCode.V3, new IPEndPoint(IPAddress.Broadcast, 161),new OctetString("public"),15000);
            });
        srcsource = new CancellationTokenSource();
        srcsource.CancelAfter(new TimeSpan(0,0,service.Length*10));
        while (!srcsource.Token.IsCancellationRequested)
        {
            await Task.Delay(100);
            if (services.Count >= service.Length)
            {
                break;
            }
        }

        // A cancelled token here means the first wait timed out before enough distinct addresses
        // were seen; only then does the V1 round start.
        if (srcsource.Token.IsCancellationRequested)
        {
            _isTwo = false;
            srcsource = new CancellationTokenSource();
            srcsource.CancelAfter(new TimeSpan(0, 0, service.Length * 10));
            Task.Factory.StartNew(
                async () =>
                {
                    await discoverer.DiscoverAsync(VersionCode.V1, new IPEndPoint(IPAddress.Broadcast, 161),new OctetString("public"),15000);
                });  
        }
        // Waits again only if the count was not reached; srcsource is renewed for a v1 fallback,
        // so it gets its own waiting time.
        while (!srcsource.Token.IsCancellationRequested)
        {
            await Task.Delay(100);
            if (services.Count >= service.Length)
            {
                break;
            }
        }
        // Cancelling this token stops the consumer loop, which checks the token on each pass.
        cancellationTokenSource.Cancel();
        // Removing the handler stops later answers from still-running discoveries from reaching
        // the queue.
        discoverer.AgentFound -= Discoverer_AgentFound;
    }

    private void Discoverer_AgentFound(object? sender, AgentFoundEventArgs e)
    {
        lock (valuePairs)
        {
            valuePairs.Enqueue(new KeyValuePair<IPAddress, Variable>(e.Agent.Address, e.Variable));
        }
    }

    internal void SnmpServiceRequesterStartFinder(ServiceRequest[] reqData)
    {
        var cts = new CancellationTokenSource();
        var po = new ParallelOptions();
        po.CancellationToken = cts.Token;
        po.MaxDegreeOfParallelism = 8;
        List<BasicData> basicDatas = new List<BasicData>();
        try
        {
            ThreadPool.GetMinThreads(out var workerThreads, out var completionPortThreads);
            // Raises the thread pool's minimum worker and completion-port thread counts by 8 each.
            // This setting applies to the whole process.
            ThreadPool.SetMinThreads(workerThreads + 8, completionPortThreads + 8);
            Parallel.ForEach(reqData, i =>
            {
                return;
            });
        }
        catch
        {
        }
    }
}
}
