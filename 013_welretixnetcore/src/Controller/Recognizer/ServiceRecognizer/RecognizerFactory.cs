/*
 * Turns a list of device links into discovered service records. The constructor splits the links
 * into an SNMP queue and a queue of all others. Start runs an SSDP search in the background and,
 * when SNMP devices exist, an SNMP pass as well, then polls two completion flags until both are
 * set or the token is cancelled. The SNMP pass broadcasts discovery once per protocol version,
 * matches responders to queued devices by IP, marks them Checked, records one service per device
 * and then queries each checked device for values. CheckDevices maps Zeroconf announcements onto
 * the other queue, and all paths share the entries' Checked flags and the _answers list that Start
 * returns.
 */
using welreTix.netcore.Controller.Recognizer.SNMP;
using welreTix.netcore.Controller.Recognizer.ZeroConfirm;
using welreTix.netcore.Controller.UPNP.Base;
using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects.Files;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Messaging;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;
using welreTix.netcore.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller.Recognizer.ServiceRecognizer
{
    /// <summary>
    /// A enumeration of discoverers, zeroconf, snmp ...
    /// </summary>
    internal partial class RecognizerFactory
    {

        /// <summary>
        /// Every link whose Art is not SNMP; CheckDevices searches it by MAC or IP and sets Checked
        /// on the entry it finds.
        /// </summary>
        private List<ServiceLinksForDevicesBase> _ZeroConfigqueue;
        private List<ServiceLinksForDevicesBase> _snmpQueue;
        /// <summary>
        /// The very list passed to the constructor, so StartSSDP walks every device regardless of
        /// its type.
        /// </summary>
        private List<ServiceLinksForDevicesBase> _allQueue;

        /// <summary>
        /// Results returned by Start; CheckDevices skips exact duplicates, while the SNMP pass adds
        /// one entry per device because it ignores entries already Checked.
        /// </summary>
        private List<ServiceBaseDevices> _answers;

        // both must be true to stop the Thread
        private bool _IsAllSnmp;
        private bool _IsAllZero;



        /// <summary>
        /// Both queues hold the same objects as devices, so a Checked flag set through either queue
        /// is also seen through _allQueue. Example: three links of which one has Art SNMP give a
        /// one-entry SNMP queue and a two-entry Zeroconf queue.
        /// </summary>
        public RecognizerFactory(List<ServiceLinksForDevicesBase> devices)
        {
            _allQueue = devices;
            _answers = new List<ServiceBaseDevices>();
            _snmpQueue = devices.Where(y => y.Art == ArtOfProgrammingType.SNMP).ToList();
            _ZeroConfigqueue = devices.Where(y => y.Art != ArtOfProgrammingType.SNMP).ToList();
            snmpRecognizer = new SnmpRecognizer();
            tr64Discovery = new Tr64Discovery();
        }

        public async Task<List<ServiceBaseDevices>> Start(CancellationTokenSource token)
        {
            // Task.Factory.StartNew with an async lambda returns a Task<Task> that completes at
            // the first await, and it is discarded, so Start never waits for the SSDP search.
            _ = Task.Factory.StartNew(async () =>
                {
                    await StartSSDP(token.Token);
                },
                token.Token);

            // With no SNMP devices, no SNMP task starts.
            if (_snmpQueue.Count > 0)
            {
                _IsAllSnmp = false;
                _ = Task.Factory.StartNew(
                    async () =>
                    {
                        await StartSnmpFactory(token.Token);
                    },
                    token.Token);
            }

            if (_ZeroConfigqueue.Count > 0)
            {
                _IsAllZero = false;
            }

            // Polls every 10 ms and leaves when the token is cancelled or when both flags read
            // true.
            while (!token.Token.IsCancellationRequested && (!_IsAllSnmp || !_IsAllZero))
            {
                await Task.Delay(10);
            }

            // waiting for both 
            if (_IsAllSnmp && _IsAllZero)
            {
                // Cancelling the caller's source also signals the background tasks, which were
                // started with the same token, and the 200 ms pause gives them a moment to observe
                // it before the list is handed back.
                token.Cancel();

                await Task.Delay(200);
            }

            // The live list is returned, not a copy.
            return _answers;
        }

        #region SSDP

        /// <summary>
        /// The constructor creates an instance, and StartSSDP replaces it with a fresh one on each
        /// call.
        /// </summary>
        private Tr64Discovery? tr64Discovery;

        /// <summary>
        /// Searches the network through Tr64Discovery, reads the ARP table through APRTable, and
        /// for every device link tries to tie it to an SSDP responder. A link with a MAC is
        /// resolved to an IP through the table, and a link without one falls back to its own IP.
        /// Nothing happens when the search returns null or no devices, or when the table is empty.
        /// </summary>
        private async Task StartSSDP(CancellationToken tokenSource)
        {

            tr64Discovery = new Tr64Discovery();
            List<SsdpDevice> devices = await tr64Discovery.Start(tokenSource);
            if (devices != null && devices.Count > 0)
            {
                List<ServiceBaseDevices> services = new List<ServiceBaseDevices>();

                // Table entries pair a MacAddress with an IPAddress; the lookup below compares
                // MACs with ==, so both strings must be written in exactly the same format to
                // match.
                var APR = new APRTable().GetAPRTable();
                if (APR.Count > 0)
                {
                    // get all Routers and Clients
                    for (int i = 0; i < _allQueue.Count; i++)
                    {

                        if (!string.IsNullOrEmpty(_allQueue[i].MacAddress))
                        {
                            var mac = APR.FirstOrDefault(y => y.MacAddress == _allQueue[i].MacAddress);

                            if (mac != null && devices.FirstOrDefault(y => y.PresentationUrl.Host.Contains(mac.IPAddress)
                                || y.Services.Any(x => x.ControlUrl.Host.Contains(mac.IPAddress))) != null)
                            {

                            }
                        }
                        else if (!string.IsNullOrEmpty(_allQueue[i].IpAddress))
                        {

                        }
                    }
                }
            }
        }

        #endregion


        #region/// Zeroconf ///

        /// <summary>
        /// Consumes Zeroconf results. For each model with at least one service, it finds the
        /// matching queue entry, marks it Checked and turns each service of a known type into a
        /// ServiceBaseDevices. A null list does nothing, and models with no matching entry are
        /// ignored.
        /// </summary>
        private void CheckDevices(List<ZeroConfModel> models)
        {
            if (models != null)
            {
                foreach (var model in models.Where(y => y.Services.Count > 0))
                {
                    ServiceLinksForDevicesBase find;
                    // Matches by MAC when the announcement carries one (a substring match),
                    // otherwise by the exact IP, and the first queue entry that matches wins.
                    if (!string.IsNullOrEmpty(model.MacAddress))
                    {
                        find = _ZeroConfigqueue!.FirstOrDefault(y => y.MacAddress.Contains(model.MacAddress));
                    }
                    else
                    {
                        find = _ZeroConfigqueue!.FirstOrDefault(y => y.IpAddress == model.IpAddress);
                    }

                    if (find != null)
                    {
                        // Checked is set as soon as the device is found, even if none of its
                        // service types is known below.
                        find.Checked = true;

                        foreach (var item in model.Services)
                        {
                            ServiceBaseDevices? service;
                            switch (item.Type)
                            {
                                case "http": service = new ServiceBaseDevices
                                    {
                                        DeviceId = find.DeviceId,
                                        Link = "http://" + model.IpAddress,
                                        Path = item.Property,
                                        Port = item.Port,
                                        Art = ArtOfProgrammingType.WebView
                                    };
                                    break;

                                case "https": service = new ServiceBaseDevices
                                    {
                                        DeviceId = find.DeviceId,
                                        Link = "https://" + model.IpAddress,
                                        Path = item.Property,
                                        Port = item.Port,
                                        Art = ArtOfProgrammingType.WebView
                                    };
                                    break;

                                case "mjpeg": service = new ServiceBaseDevices
                                    {
                                        DeviceId = find.DeviceId,
                                        Link = model.IpAddress,
                                        Path = item.Property,
                                        Port = item.Port,
                                        Art = ArtOfProgrammingType.Remote
                                    };
                                    break;
                                case "rtsp": service = new ServiceBaseDevices
                                    {
                                        DeviceId = find.DeviceId,
                                        Link = "rtsp://" + model.IpAddress,
                                        Path = item.Property,
                                        Port = item.Port,
                                        Art = ArtOfProgrammingType.Remote
                                    };
                                    break;
                                case "sftp":
                                case "googlecast": service = new ServiceBaseDevices
                                    {
                                        DeviceId = find.DeviceId,
                                        Link = "sftp://" + model.IpAddress,
                                        Path = item.Property,
                                        Port = item.Port,
                                        Art = ArtOfProgrammingType.FileTransferBackground
                                    };
                                    break;
                                case "ftp": service = new ServiceBaseDevices
                                    {
                                        DeviceId = find.DeviceId,
                                        Link = "ftp://" + model.IpAddress,
                                        Path = item.Property,
                                        Port = item.Port,
                                        Art = ArtOfProgrammingType.FileTransferBackground
                                    };
                                    break;
                                case "ftps": service = new ServiceBaseDevices
                                    {
                                        DeviceId = find.DeviceId,
                                        Link = "ftps://" + model.IpAddress,
                                        Path = item.Property,
                                        Port = item.Port,
                                        Art = ArtOfProgrammingType.FileTransferBackground
                                    };
                                    break;

                                case "ssh":
                                case "telnet": service = new ServiceBaseDevices
                                    {
                                        DeviceId = find.DeviceId,
                                        Link = model.IpAddress,
                                        Path = item.Property,
                                        Port = item.Port,
                                        Art = ArtOfProgrammingType.Ssh
                                    };
                                    break;

                                case "local": service = new ServiceBaseDevices
                                    {
                                        DeviceId = find.DeviceId,
                                        Link = model.IpAddress,
                                        Path = item.Property,
                                        Port = item.Port,
                                        Art = ArtOfProgrammingType.KVM
                                    };
                                    break;

                                // Unknown types produce null and are not added.
                                default: service = null; break;
                            }

                            // Deduplicates on all five fields. The same http service announced
                            // twice for one device ends up once in _answers, while the same
                            // service on another port is kept as a second entry.
                            if (service != null && !_answers.Any(y => y.DeviceId == service.DeviceId && y.Path == service.Path && y.Link == service.Link && y.Art == service.Art && y.Port == service.Port))
                            {
                                _answers.Add(service);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region /// SNMP ///

        private SnmpRecognizer? snmpRecognizer;

        /// <summary>
        /// Created anew by each StartSnmpFactory call. CreateTask and CreateV3Task dereference it
        /// with !, so they must run only after StartSnmpFactory has set it.
        /// </summary>
        private SnmpRecognizerFactory? factory;

        /// <summary>
        /// Startup Quiery process.
        /// </summary>
        public async Task StartSnmpFactory(CancellationToken _token)
        {
            // Runs one discovery round per listed version until every SNMP device is Checked or
            // the versions run out. It then queries the checked devices: V3 devices with stored
            // users through CreateV3Task, and the others through CreateTask. It blocks until those
            // queries end or _token is cancelled.
            factory = new SnmpRecognizerFactory();

            CancellationTokenSource tokenSource = new CancellationTokenSource();
            // One time budget covers all rounds, at 10 seconds per SNMP device: three devices give
            // 30 seconds. This source is separate from _token, so cancelling Start does not
            // shorten discovery.
            tokenSource.CancelAfter(new TimeSpan(0, 0, 10 * _snmpQueue.Count));

            // A round stops early after this many answers: 5 devices give 5/10+1 = 1, and 25
            // devices give 3.
            int maxCount = _snmpQueue.Count / 10 + 1;

            // Versions are tried in array order, and entries already Checked are skipped, so a
            // device keeps the first version that reached it.
            foreach (var item in new VersionCode[] {VersionCode.V2, VersionCode.V2U , VersionCode.V1, VersionCode.V1, VersionCode.V3 })
            {
                var f = await factory.StartDiscovery(tokenSource.Token, item, maxCount);
                if(f != null && f.Count > 0)
                {
                    // fill Flag in _snmpQueue
                    for (int i = 0; i < f.Count; i++)
                    {
                        for (int j = 0;  j < _snmpQueue.Count; j++)
                        {
                            // IPAddress.Parse throws FormatException on a malformed stored IP,
                            // which ends the whole SNMP pass. A responder matches the first entry
                            // with an equal address; if that entry is already Checked, the
                            // responder is skipped.
                            if (IPAddress.Parse(_snmpQueue[j].IpAddress).Equals(f[i].iP.Address))
                            {
                                if (_snmpQueue[j].Checked)
                                {
                                    break;
                                }
                                else
                                {
                                    _snmpQueue[j].Checked = true;
                                    _snmpQueue[j].Add(item);
                                    // The agent that answered is the device's SNMP service.
                                    _answers.Add(new ServiceBaseDevices { DeviceId = _snmpQueue[j].DeviceId, Link = _snmpQueue[j].IpAddress, Port = f[i].iP.Port, Art = _snmpQueue[j].Art });
                                    break;
                                }
                            }
                        }
                    }
                }

                // Once every device has answered, the remaining versions are not tried.
                if (_snmpQueue.All(y => y.Checked))
                {
                    break;
                }
            }

            // start the clientpart
            List<Task> tasks = new();

            // V3 devices need credentials, so GetPwds is asked for the users of all of them at
            // once, by DeviceId.
            var devicesWithUsers = _snmpQueue.Where(y => y.IsV3()).ToList();

            if (devicesWithUsers.Count > 0)
            {
                var usersDevices =  GetPwds([.. devicesWithUsers.Select(y => y.DeviceId)]);
                if (usersDevices.Count > 0)
                {
                    for (int i = 0; i < devicesWithUsers.Count; i++)
                    {
                        var data = usersDevices.Where(y => y.DeviceId == devicesWithUsers[i].DeviceId).ToList();
                        if (data.Count > 0)
                        {
                            devicesWithUsers[i].AddUsers(data);
                            tasks.Add(CreateV3Task(devicesWithUsers[i]));
                        }
                        else
                        {
                            // A V3 device without stored users is marked unchecked again, so it
                            // gets no query and counts as not answered.
                            devicesWithUsers[i].Checked = false;
                        }
                    }
                }
            }


            // Only non-V3 devices that answered discovery are queried here; unchecked ones are
            // skipped.
            foreach (var item in _snmpQueue.Where(y => y.Checked && !y.IsV3()))
            {
                var task = CreateTask(item);
                if (task != null)
                {
                    tasks.Add(task);
                }
            }

            // Task.WaitAll blocks the calling thread and throws OperationCanceledException if
            // _token is cancelled before all queries finish.
            Task.WaitAll(tasks.ToArray(), _token);
        }


        /// <summary>
        /// Tries every user of the device in turn. A user with a non-empty DeviceId and SNMP
        /// security settings from GetSnmp is used for a V3 query to port 161 with its login name.
        /// Each non-empty result is added to the device, so variables from several users
        /// accumulate.
        /// </summary>
        private async Task CreateV3Task(ServiceLinksForDevicesBase device)
        {
            UsersForDevice? u = null;
            foreach (var user in device.Users)
            {
                u = user;
                if (u.DeviceId != Guid.Empty)
                {
                    var sec = u.GetSnmp();
                    if (sec != null)
                    {
                        var variables = await factory!.GetValues(new System.Net.IPEndPoint(IPAddress.Parse(device.IpAddress), 161),
                        VersionCode.V3, u.LoginName, sec);
                        if (variables != null && variables.Count > 0)
                        {
                            device.AddVariables(variables);
                        }

                        u = null;
                    }
                    else
                    {
                        u = null;
                    }
                }
            }
        }




        /// <summary>
        /// Queries port 161 with the version that the device's GetVariable returns and with no V3
        /// credentials, adding any non-empty result to the device.
        /// </summary>
        private async Task CreateTask(ServiceLinksForDevicesBase device)
        {
            var variables = await factory!.GetValues(new System.Net.IPEndPoint(IPAddress.Parse(device.IpAddress), 161),
                device.GetVariable(), null, null);

            if (variables != null && variables.Count > 0)
            {
                device.AddVariables(variables);
            }
        }
        #endregion
    }

    /// <summary>
    /// One discovery response: the agent's endpoint, the variable it returned and the version of
    /// the round that heard it.
    /// </summary>
    struct InternalRepetition
    {
        internal Variable Variable { get; set; }
        internal System.Net.IPEndPoint iP { get; set; }

        internal VersionCode VersionCode { get; set; }
    }

    /// <summary>
    /// Recognizing SNMP services from the network
    /// </summary>
    internal class SnmpRecognizerFactory
    {

        /// <summary>
        /// Filled by the AgentFound handler and drained at the end of each StartDiscovery round.
        /// </summary>
        private Queue<InternalRepetition> _queue = new();

        private Discoverer discoverer = new();

        /// <summary>
        /// GetValues walks the Id of each entry.
        /// </summary>
        private List<Variable> _walkingVariables = new List<Variable>();

        private List<Variable> _gettingVariables = new List<Variable>();

        /// <summary>
        /// Stamped onto every answer queued while the round runs.
        /// </summary>
        private VersionCode _currentCode;

        /// <summary>
        /// Handler for the event when an SNMP agent is found. Adds the agent to the queue.
        /// </summary>
        private void Discoverer_AgentFound(object sender, welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Messaging.AgentFoundEventArgs e)
        {
            _queue.Enqueue(new InternalRepetition { iP = e.Agent, Variable = e.Variable, VersionCode = _currentCode });
        }

        /// <summary>
        /// Startup discovering process.
        /// </summary>
        public async Task<List<InternalRepetition>> StartDiscovery(CancellationToken source, VersionCode version, int maxCode)
        {
            // Set before subscribing, so the answers of this round carry its version.
            _currentCode = version;

            // Subscribed once per round and removed by StopDiscovery, so handlers do not pile up
            // across rounds.
            discoverer.AgentFound += Discoverer_AgentFound;
            // Broadcasts a discovery request to port 161 with the "public" community and listens
            // 5 s for answers, so a round ends within the 10 s the caller gives each device.
            await discoverer.DiscoverAsync(version, new IPEndPoint(GlobalData.SnmpDiscoveryAddress, 161), new OctetString("public"), 5000);

            // Polls every 100 ms until maxCode answers are queued or the token fires. Since the
            // caller reuses one token for all rounds, every round after the time budget ends waits
            // one 100 ms step and returns whatever has arrived.
            do
            {
                await Task.Delay(100);
            } while (!source.IsCancellationRequested && _queue.Count < maxCode);

            StopDiscovery();

            List<InternalRepetition> answers = new List<InternalRepetition>();

            // Moves all queued answers into the returned list.
            while(_queue.Count > 0)
            {
                if(_queue.TryDequeue(out InternalRepetition refer))
                {
                    answers.Add(refer);
                }
            }

            return answers;
        }

        /// <summary>
        /// Stop
        /// </summary>
        public void StopDiscovery()
        {
            discoverer.AgentFound -= Discoverer_AgentFound;
        }

        /// <summary>
        /// For each walking variable, walks its subtree on the endpoint with the "public"
        /// community, NoAuthNoPriv and a 6000 ms timeout, then gets the values of the entries
        /// found.
        /// </summary>
        public async Task<List<Variable>?> GetValues(IPEndPoint point,  VersionCode version, string? user = null, SnmpClass? snmp = null)
        {
            Dictionary<Variable, List<Variable>> dic = new();

            foreach (var item in _walkingVariables)
            {
                var f = Methods.Walk(item.Id, "public", point, version,
                    WalkMode.Default, SNMPV3Security.NoAuthNoPriv, "Admin", null, null, 6000,
                    SNMPV3AuthenticationProvider.MD5, SNMPV3PrivacyProvider.AES);
                if(f.Count > 0)
                {
                    Methods.Get(f, "public", point, version,
                                        SNMPV3Security.NoAuthNoPriv, "Admin", null, null, 6000,
                                        SNMPV3AuthenticationProvider.MD5, SNMPV3PrivacyProvider.AES, false);
                }
            }

            return null;
        }
    }
}
