/*
 * Advertises a set of DNS service profiles over multicast DNS and records which remote addresses
 * asked about them. Start runs on a background task that creates a new MulticastService, attaches
 * a query handler that answers matching TXT questions and queues a report, advertises every
 * profile through ServiceDiscovery, then starts listening. Stop cancels, stops and disposes the
 * service and returns the collected reports.
 */
using Makaretu.Dns;
using welreTix.netcore.TestForGateway.Models;
using System.Collections.Concurrent;

namespace welreTix.netcore.TestForGateway.CommunicEt;

internal class MdnsServer
{
    MulticastService _mdns = new MulticastService();
    private readonly CancellationTokenSource _token = new();
    Memory<DnsServiceProfile> _profiles;
    /// <summary>
    /// Filled by the query handler and read by Stop.
    /// </summary>
    ConcurrentQueue<MdnsReport> reports = new ConcurrentQueue<MdnsReport>(); 
    internal void Start ()
    {
        Task.Factory.StartNew(() =>
        {
            _mdns = new MulticastService();
            _mdns.QueryReceived += (s, e) =>
            {
                var start = 0;
                while (start < _profiles.Length)
                {
                    // Matching is by substring, so one query can match several profiles, and each
                    // match gets its own report and answer.
                    if (e.Message.Questions.Any(y =>
                            y.Type == DnsType.TXT &&
                            y.Name.ToString().Contains(_profiles.Span[start].Type)))
                    {
                        reports.Enqueue(new MdnsReport
                        {
                            IpAddress = e.RemoteEndPoint.Address.ToString(),
                            Name = _profiles.Span[start].Type
                        });

                        var response = e.Message.CreateResponse();
                        response.Answers.Add(new TXTRecord()
                        {
                            Name = Environment.MachineName + "_" + _profiles.Span[start].Type,
                            Strings = _profiles.Span[start].CreateAnswer()
                        });
                        _mdns.SendAnswer(response, true);

                    }

                    start++;
                }
                
            };
            var discovery = new ServiceDiscovery(_mdns);
            for (var i = 0; i < _profiles.Length; i++)
            {
                var service =
                    new ServiceProfile(Environment.MachineName, "._" + _profiles.Span[i].Type, _profiles.Span[i].Port);
                if (_profiles.Span[i].Props != null)
                {
                    if (_profiles.Span[i].Props!.Length > 0)
                    {
                        for (var j = 0; j < _profiles.Span[i].Props!.Length; j++)
                        {
                            // Only the first two pieces of each split are used; for example,
                            // "ver=1=2" gives the key "ver" and the value "1".
                            service.AddProperty(_profiles.Span[i].Props![j].Split("=")[0], _profiles.Span[i].Props![j].Split("=")[1]);
                        }
                    }
                }
                discovery.Advertise(service);
            }
            _mdns.Start();
        }, _token.Token);
    }

    internal List<MdnsReport> Stop()
    {
        _token.Cancel();
        _mdns.Stop();
        _mdns.Dispose();

        // Returns a snapshot of every report queued since Start.
        return reports.ToList();
    }
}
