/*
 * Collects captured Ethernet/IPv4 packets and turns them into one device fingerprint guess per
 * address. AddPacket queues packets, and Init starts background loops that poll lock-guarded
 * queues every 10 ms. TryToDispatch splits the packets: UDP goes to TransformUdpPacket for DHCP,
 * and TCP goes to queues read by TryToDispatchTcp and, for SYN or ACK segments when withBoth is
 * set, by TryToDispatchSameTcp and TryToAnswer. Their records build up in Fingers, SelfSigned and
 * UdpFingers until GetAllData drains them, groups them by IP address and asks LaplaceQuotience for
 * the best choice. AwaitAtPacket must register a source before its TCP packets are fingerprinted.
 */
using PacketDotNet;
using welreTix.netcore.Controller.Recognizer;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner;
using welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.ServiceBase;
using welreTix.netcore.DeviceInfo.HardwareLibrary.CapSniffer.ResultMiner.Session;
using System.Collections;
using System.Collections.Concurrent;
using System.Net;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary
{
    internal class Tasks
    {
        /// <summary>
        /// Every fingerprint lookup here goes through this one Loader: DHCP, TCP client, TCP
        /// server, TCP print and MAC age.
        /// </summary>
        private Loader loader = new Loader("macstr", "sipXml", "sslXML",
            "sssJson", "sslCsv", "tcpFingerprintXML", "dhcpFingerPrint", "httpServer", "webAgent", "#loadAndroidF#");
        /// <summary>
        /// Every worker loop reads this token once when it starts, so Init must replace a cancelled
        /// source before it starts new workers.
        /// </summary>
        private CancellationTokenSource _cancelAll = new CancellationTokenSource();
        /// <summary>
        /// Holds one record per TCP fingerprint from TryToDispatchTcp and TryToDispatchSameTcp;
        /// GetAllData drains it.
        /// </summary>
        private Queue<FingerChecK> Fingers = new Queue<FingerChecK>();
        /// <summary>
        /// Holds fingerprints that TryToAnswer grouped by source address and source port.
        /// </summary>
        private Queue<FingerChecKTcp> SelfSigned = new Queue<FingerChecKTcp>();
        /// <summary>
        /// Holds DHCP results whose names all stayed at or below 50 in TransformUdpPacket.
        /// </summary>
        private Queue<UdpFingerChecK> UdpFingers = new Queue<UdpFingerChecK>();
        /// <summary>
        /// Holds source addresses, as strings, that AwaitAtPacket registered; TryToDispatchTcp
        /// fingerprints only TCP packets from these sources.
        /// </summary>
        private HashSet<string> _ipAddress = new HashSet<string>();
        private Queue<Packet> _packets = new Queue<Packet>();
        /// <summary>
        /// Gets every TCP segment. When _withBoth is set, the same SYN or ACK segment objects also
        /// go into _clones and _answerClones.
        /// </summary>
        private Queue<TcpPacket> _tcps = new Queue<TcpPacket>();
        private Queue<TcpPacket> _clones = new Queue<TcpPacket>();
        private Queue<TcpPacket> _answerClones = new Queue<TcpPacket>();
        private IPAddress _privateAddress;
        private bool _withBoth;
        private string ipAddress;
        private CancellationTokenSource _dispatchToken = new CancellationTokenSource();
        private CancellationTokenSource _dispatchTcpToken = new CancellationTokenSource();
        private bool _onlyPrivate = true;

        /// <summary>
        /// Raised with a null sender when a DHCP result has a name above 50; that result is then
        /// not queued for GetAllData.
        /// </summary>
        internal event EventHandler<BasicFingerPrinter> DhcpPrint;
        internal event EventHandler<string> BadAlert;

        private void TransformUdpPacket(UdpPacket packet, IPPacket ip, string mac)
        {
            DhcpV4Packet dhcp;
            // Only destination ports 67 and 68 (the DHCP server and client ports) are read; other
            // UDP traffic is ignored.
            switch (packet.DestinationPort)
            {
                case 67:
                case 68:

                    dhcp = packet.PayloadPacket as DhcpV4Packet;
                    if (dhcp != null)
                    {
                        // The observed TTL is rounded up to its likely initial value first, for
                        // example 60 becomes 64, before the DHCP lookup.
                        var finger = loader.GetDhcp(dhcp, GetOriginalTimeToLive((byte)ip.TimeToLive));
                        if (finger != null && finger.Count > 0)
                        {

                            // The lookup's matches and the sum of their weights go to
                            // CheckFingerPrint, which returns the scored names.
                            var pri = LaplaceQuotience.CheckFingerPrint(finger.ToArray(), finger.Sum(y => y.Weight));
                            pri.Port = packet.SourcePort;
                            pri.IpAddress = ip.SourceAddress.ToString();
                            pri.MacAddress = mac;

                            if (pri.Names != null && pri.Names.Length > 0)
                            {
                                for (int i = 0; i < pri.Names.Length; i++)
                                {
                                    // The first name scoring above 50 settles the device at once.
                                    // If no name does, the raw fingerprints are queued below so
                                    // that GetAllData can combine them with other evidence.
                                    if (pri.Names[i].Propability > 50)
                                    {
                                        DhcpPrint?.Invoke(null, pri);
                                        return;
                                    }
                                }
                            }
                            Put(UdpFingers, new UdpFingerChecK() { Finger = finger, Point = ip.SourceAddress, MacAddress = pri.MacAddress });


                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// Starts the workers and returns at once. withBoth is assigned after the first worker
        /// starts, but the workers that depend on it are started afterwards. The tasks loop until
        /// StopExecute cancels _cancelAll; a later Init starts them again.
        /// </summary>
        internal async void Init(int _timeForQue, bool withBoth)
        {
            if (_cancelAll.IsCancellationRequested)
                _cancelAll = new CancellationTokenSource();
            // None of these tasks is awaited, so Init returns as soon as they are queued; the
            // token only stops a task that has not started yet.
            Task.Factory.StartNew(async () => await TryToDispatch(), _cancelAll.Token);
            _withBoth = withBoth;
            Task.Factory.StartNew(async () => await TryToDispatchTcp(), _cancelAll.Token);
            if (_withBoth)
                Task.Factory.StartNew(async () => await TryToDispatchSameTcp(), _cancelAll.Token);
            Task.Factory.StartNew(async () => await TryToAnswer(), _cancelAll.Token);
        }

        private async Task TryToAnswer()
        {
            var token = _cancelAll.Token;
            List<IPAddress> _answered = new List<IPAddress>();
            // This loop has no delay, so while _answerClones is empty it spins without yielding and
            // keeps a thread-pool thread busy.
            while (!token.IsCancellationRequested)
            {
                // Built fresh on each outer pass, so grouping by address and port only spans the
                // segments taken in one pass.
                Dictionary<IPAddress, FingerChecKTcp> _findedTcp = new Dictionary<IPAddress, FingerChecKTcp>();
                while (_answerClones.Count > 0)
                {
                    TcpPacket tcp;
                    // Nothing adds to _answered, so this check never filters; _findedTcp gathers
                    // one pass and is then handed to SelfSigned, and this loop reads its own copy
                    // of each clone from _answerClones.
                    if (TryTake(_answerClones, out tcp) && !_answered.Contains(((IPPacket)tcp.ParentPacket).SourceAddress))
                    {
                        IPPacket ip = ((IPPacket)tcp.ParentPacket);

                        var finger = loader.GetTcpClientFinger(tcp);

                        if (finger.Count > 0)
                        {
                            // Successive segments from the same address and source port merge
                            // their fingerprints. For example, ports 5000, 5000, 5001 from one
                            // host give one 5000 entry with both sets, then a 5001 entry.
                            if (_findedTcp.ContainsKey(ip.SourceAddress))
                            {
                                if (_findedTcp[ip.SourceAddress].Port == tcp.SourcePort)
                                {
                                    _findedTcp[ip.SourceAddress].Finger.AddRange(finger);
                                    continue;
                                }
                            }


                            // An entry for the same address with a different source port is
                            // handed to SelfSigned before the new port replaces it.
                            if (_findedTcp.TryGetValue(ip.SourceAddress, out var previous))
                                Put(SelfSigned, previous);
                            _findedTcp[ip.SourceAddress] = new FingerChecKTcp()
                            {
                                Finger = finger,
                                MacAddress = ((EthernetPacket)((IPPacket)tcp.ParentPacket).ParentPacket).SourceHardwareAddress.ToString(),
                                Point = ((IPPacket)tcp.ParentPacket).SourceAddress,
                                Port = tcp.SourcePort

                            };
                        }
                    }
                }
                // Entries still open at the end of a pass are queued, so each pass hands every
                // group it built to SelfSigned.
                foreach (var found in _findedTcp.Values)
                    Put(SelfSigned, found);
            }
        }

        private async Task TryToDispatchSameTcp()
        {
            var token = _cancelAll.Token;
            while (!token.IsCancellationRequested)
            {
                while (_clones.Count > 0)
                {
                    TcpPacket tcp;
                    if (TryTake(_clones, out tcp))
                    {
                        // Unlike TryToDispatchTcp, this path records the packet's own source
                        // address and MAC and keeps the TCP flags, with the TTL rounded up first.
                        var fingerPrint = loader.GetTcpPrint(tcp, GetOriginalTimeToLive((byte)((IPPacket)tcp.ParentPacket).TimeToLive));

                        if (fingerPrint != null && fingerPrint.Count > 0)
                        {
                            for (int i = 0; i < fingerPrint.Count; i++)
                            {
                                Put(Fingers, new FingerChecK()
                                {

                                    Finger = fingerPrint[i],
                                    MacAddress = ((EthernetPacket)((IPPacket)tcp.ParentPacket).ParentPacket).SourceHardwareAddress.ToString(),
                                    IsTcp = true,
                                    Point = ((IPPacket)tcp.ParentPacket).SourceAddress,
                                    Flags = tcp.Flags

                                });
                            }
                        }
                    }


                }
                await Task.Delay(10);

            }
        }

        private async Task TryToDispatchTcp()
        {
            var token = _cancelAll.Token;
            while (!token.IsCancellationRequested)
            {
                // Segments from sources not yet registered are set aside here and requeued after
                // the pass, so they keep cycling every 10 ms until AwaitAtPacket registers their
                // source or Clear empties _tcps.
                Queue<TcpPacket> _hold = new Queue<TcpPacket>();
                while (_tcps.Count > 0)
                {


                    TcpPacket tcp;
                    if (TryTake(_tcps, out tcp))
                    {
                        // The cast holds because TryToDispatch only queues TCP taken from IPv4
                        // packets.
                        var ip = ((IPv4Packet)tcp.ParentPacket);
                        if (_ipAddress.Contains(ip.SourceAddress.ToString()))
                        {

                            // A source equal to _privateAddress gets a client fingerprint and any
                            // other source gets a server fingerprint; both branches file the
                            // result under the destination address and destination MAC.
                            if (ip.SourceAddress == _privateAddress)
                            {
                                var fingerPrint = loader.GetTcpClientFinger(tcp);
                                if (fingerPrint != null && fingerPrint.Count > 0)
                                {
                                    for (int i = 0; i < fingerPrint.Count; i++)
                                    {
                                        Put(Fingers, new FingerChecK()
                                        {
                                            Finger = fingerPrint[i],
                                            MacAddress = ((EthernetPacket)ip.ParentPacket).DestinationHardwareAddress.ToString(),
                                            Point = ip.DestinationAddress

                                        });
                                    }
                                }
                            }
                            else
                            {
                                var fingerPrint = loader.GetTcpServerFinger(tcp, ip);


                                if (fingerPrint != null && fingerPrint.Count > 0)
                                {
                                    for (int i = 0; i < fingerPrint.Count; i++)
                                    {
                                        Put(Fingers, new FingerChecK()
                                        {
                                            Finger = fingerPrint[i],
                                            MacAddress = ((EthernetPacket)ip.ParentPacket).DestinationHardwareAddress.ToString(),
                                            Point = ip.DestinationAddress
                                        });
                                    }
                                }
                            }

                        }
                        else
                            _hold.Enqueue(tcp);

                    }
                }
                // Requeuing only after the inner loop ends stops held segments from being taken
                // again in the same pass, which would loop forever.
                while (_hold.Count > 0)
                    Put(_tcps, _hold.Dequeue());


                // The 10 ms delay keeps the outer loop from spinning while _tcps is empty or holds
                // only unregistered segments.
                await Task.Delay(10);
            }





        }

        private async Task TryToDispatch()
        {
            var token = _cancelAll.Token;
            while (!token.IsCancellationRequested)
            {
                while (_packets.Count > 0)
                {
                    Packet packet;
                    if (TryTake(_packets, out packet))
                    {
                        // Non-Ethernet frames and non-IPv4 payloads are dropped here without
                        // notice.
                        var pkt = packet.Extract<EthernetPacket>();
                        if (pkt is not null && pkt.Type == EthernetType.IPv4)
                        {
                            IPv4Packet? pktv4 = packet.Extract<IPv4Packet>();
                            if (pktv4 != null)
                            {
                                switch (pktv4.Protocol)
                                {
                                    case ProtocolType.Udp:

                                        // Each UDP packet starts its own task, so DHCP results and
                                        // DhcpPrint events can arrive in any order.
                                        Task.Factory.StartNew(() => TransformUdpPacket(pktv4.Extract<UdpPacket>(), pktv4, pkt.SourceHardwareAddress.ToString()));
                                        break;
                                    case ProtocolType.Tcp:

                                        var tcp = pktv4.Extract<TcpPacket>();
                                        if (tcp == null)
                                            break;
                                        // The queues are plain Queue<T>; every read and write
                                        // takes a lock on the queue.
                                        Put(_tcps, tcp);
                                        if (_withBoth)
                                        {
                                            // Only SYN or ACK segments are copied, and only when
                                            // Init was called with withBoth; the same object goes
                                            // into both queues.
                                            if (tcp.Synchronize || tcp.Acknowledgment)
                                            {
                                                Put(_clones, tcp);
                                                Put(_answerClones, tcp);
                                            }

                                        }

                                        break;

                                }

                            }
                        }
                    }
                }
                await Task.Delay(10);
            }
        }

        /// <summary>
        /// Rounds a received TTL up to the nearest common initial value: 117 gives 128, 200 gives
        /// 255, 64 gives 64 and 20 gives 32.
        /// </summary>
        internal byte GetOriginalTimeToLive(byte ipTimeToLive)
        {
            if (ipTimeToLive > 128) return 255;
            if (ipTimeToLive > 64) return 128;
            if (ipTimeToLive > 32) return 64;
            return 32;
        }

        internal void AddPacket(Packet packet)
        {
            Put(_packets, packet);
        }

        /// <summary>
        /// Locks on the queue instance itself, so each queue has its own lock and producers on
        /// different queues never block each other.
        /// </summary>
        private static void Put<T>(Queue<T> queue, T item)
        {
            lock (queue)
                queue.Enqueue(item);
        }

        /// <summary>
        /// Returns false instead of throwing when another worker emptied the queue after the
        /// caller's Count check.
        /// </summary>
        private static bool TryTake<T>(Queue<T> queue, out T item)
        {
            lock (queue)
                return queue.TryDequeue(out item);
        }

        /// <summary>
        /// The loops see the cancellation only at the top of their outer loop, so each finishes its
        /// current pass first.
        /// </summary>
        internal void StopExecute()
        {
            _cancelAll.Cancel();
        }

        internal async Task<List<BasicFingerPrinter>> GetAllData()
        {
            // Maps each IP address to its counters. Index 0 counts UDP records, index 1 counts
            // distinct ports from SelfSigned, and the Fingers pass sets index 2 for new addresses.
            Dictionary<IPAddress, PrintChance> printChance = new Dictionary<IPAddress, PrintChance>();
            while (UdpFingers.Count > 0)
            {
                UdpFingerChecK udpFinger;
                lock (UdpFingers)
                    udpFinger = UdpFingers.Dequeue();

                // A second DHCP record from the same address raises the count from 1 to 2 and
                // appends its fingerprints to the existing list.
                if (printChance.ContainsKey(udpFinger.Point))
                {
                    printChance[udpFinger.Point].PrintCance[0]++;
                    printChance[udpFinger.Point].UdpFingerPrints.AddRange(udpFinger.Finger);
                }
                else
                {
                    var cancer = new PrintChance()
                    {
                        IpAddress = udpFinger.Point,
                        UdpFingerPrints = udpFinger.Finger,
                        MacAddress = udpFinger.MacAddress

                    };

                    cancer.PrintCance[0] = 1;
                    printChance.Add(udpFinger.Point, cancer);
                }


            }

            while (SelfSigned.Count > 0)
            {
                FingerChecKTcp _selfsigned;
                lock (SelfSigned)
                    _selfsigned = SelfSigned.Dequeue();

                if (printChance.ContainsKey(_selfsigned.Point))
                {
                    printChance[_selfsigned.Point].IpAddress = _selfsigned.Point;
                    printChance[_selfsigned.Point].AnotherTcp.AddRange(_selfsigned.Finger);
                    // A port already seen for this address still adds its fingerprints but does
                    // not raise the count, so the count reflects distinct ports.
                    if (!printChance[_selfsigned.Point].Ports.Contains(_selfsigned.Port))
                    {
                        printChance[_selfsigned.Point].Ports.Add(_selfsigned.Port);

                        printChance[_selfsigned.Point].PrintCance[1]++;

                    }
                }
                else
                {
                    var print = new PrintChance()
                    {
                        IpAddress = _selfsigned.Point,
                        AnotherTcp = _selfsigned.Finger,
                        MacAddress = _selfsigned.MacAddress
                    };
                    print.PrintCance[1] = 1;
                    printChance.Add(_selfsigned.Point, print);
                }

            }

            // Fingers entries add one fingerprint each, merged into AnotherTcp with any SelfSigned
            // evidence for the same address.
            while (Fingers.Count > 0)
            {
                FingerChecK fingerChecK;
                lock (Fingers)
                    fingerChecK = Fingers.Dequeue();
                if (printChance.ContainsKey(fingerChecK.Point))
                {
                    printChance[fingerChecK.Point].IpAddress = fingerChecK.Point;
                    printChance[fingerChecK.Point].AnotherTcp.Add(fingerChecK.Finger);
                    if (!printChance[fingerChecK.Point].PortsWin.Contains(fingerChecK.Port))
                    {
                        printChance[fingerChecK.Point].PortsWin.Add(fingerChecK.Port);
                        printChance[fingerChecK.Point].PrintCance[1]++;

                    }
                }

                else
                {
                    var print = new PrintChance()
                    {
                        IpAddress = fingerChecK.Point,
                        AnotherTcp = [fingerChecK.Finger],
                        MacAddress = fingerChecK.MacAddress,

                    };

                    print.PrintCance[2] = 1;
                    printChance.Add(fingerChecK.Point, print);
                }


            }

            // A ConcurrentBag is used because the parallel body below adds results from several
            // threads; the dictionary is only read there.
            ConcurrentBag<BasicFingerPrinter> resultCollection = new ConcurrentBag<BasicFingerPrinter>();

            // For each address, up to three candidates (UDP, TCP and the third slot) are scored
            // with their counters as weights. Empty slots stay null with weight 0 before
            // GetBestChoice picks one result.
            var res = Parallel.ForEach(printChance.Keys, ips =>
            {
                BasicFingerPrinter[] finger = new BasicFingerPrinter[3];
                int[] weigths = new int[3];

                if (printChance[ips].UdpFingerPrints.Count > 0)
                {
                    finger[0] = LaplaceQuotience.CheckFingerPrint(printChance[ips].UdpFingerPrints.ToArray(), printChance[ips].UdpFingerPrints.Sum(y => y.Weight));
                    weigths[0] = printChance[ips].PrintCance[0];
                }


                if (printChance[ips].AnotherTcp.Count > 0)
                {
                    finger[1] = LaplaceQuotience.CheckFingerPrint(printChance[ips].AnotherTcp.ToArray(), printChance[ips].AnotherTcp.Sum(y => y.Weight));
                    weigths[1] = printChance[ips].PrintCance[1];
                }


                if (printChance[ips].TcpWin.Count > 0)
                {
                    finger[2] = LaplaceQuotience.CheckFingerPrint(printChance[ips].AnotherTcp.ToArray(), printChance[ips].AnotherTcp.Sum(y => y.Weight));
                    weigths[2] = printChance[ips].PrintCance[2];

                }
                var best = LaplaceQuotience.GetBestChoice(finger, weigths);
                resultCollection.Add(best);

            });

            while (!res.IsCompleted)
                await Task.Delay(100);



            return resultCollection.ToList();

        }

        internal void AwaitAtPacket(string v, int count)
        {


            // Registers a source address string; the set ignores duplicates, and count is not
            // used.
            if (!_ipAddress.Contains(v))
            {
                _ipAddress.Add(v);

            }
        }

        /// <summary>
        /// Delegates to the Loader's MAC lookup, which returns null when it has no date.
        /// </summary>
        internal DateTime? GetAge(string macAddress)
        {
            return loader.GetMacAge(macAddress);
        }

        /// <summary>
        /// Empties the result queues, the TCP work queues and the registered addresses; _packets is
        /// left alone, so packets waiting for TryToDispatch stay queued.
        /// </summary>
        internal void Clear()
        {
            Fingers.Clear();
            UdpFingers.Clear();
            SelfSigned.Clear();
            _tcps.Clear();
            _clones.Clear();
            _answerClones.Clear();
            _ipAddress.Clear();
        }

        public List<BasicFingerPrinter> Basics = new List<BasicFingerPrinter>();
    }
}
