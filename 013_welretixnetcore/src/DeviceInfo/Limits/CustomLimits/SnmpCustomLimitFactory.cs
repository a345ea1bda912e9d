/*
 * Keeps the SNMP limits for the address in DeviceLink in three lists, one each for Get, Walk and
 * Trap queries, along with the SNMPv3 users that may query it. AddSnmp checks a configuration with
 * CanInit, builds or re-matches its limits through Init, TryToTransform and the Create methods,
 * then probes the device with CheckSnmpBase. FindDevice, FindNew, FindDeviceUser and ChangeLink
 * refresh a cached list of the device's OIDs, which TryFind and Founded search. CreateLimit runs
 * one polling round, with traps and gets in parallel and then walks; limits consume the answers in
 * background tasks, and problems go out through the NewTicket event. AddWarnLimits and GetReports
 * gather warnings and reports into shared concurrent bags, which ClearLimit, Clear and Stop empty.
 * IsAtWork stays false while a poll or a user merge is running, and AddWarnLimits and CreateLimit
 * do nothing while it is false.
 */
using System.Collections.Concurrent;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Messaging;
using welreTix.netcore.Controller.Recognizer.SNMP;
using System.Net;
using System.Net.NetworkInformation;
using System.Security;
using ErrorException = welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Messaging.ErrorException;
using welreTix.netcore.DeviceInfo.Limits.CustomLimits.SnmpLimitBase;
using welreTix.netcore.WebAPI;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.Enum;
using Newtonsoft.Json;
using welreTix.netcore;
using welreTix.netcore.Data.RemoteObjects.SNMPDevice;
using welreTix.netcore.Controller.Recognizer.ServiceRecognizer;
using Microsoft.Extensions.Logging;
using System.Linq;
using welreTix.netcore.Data.ClientDto;
using welreTix.netcore.Data.Vault;
using Oid = welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base.ObjectIdentifier;

namespace welreTix.netcore.DeviceInfo.Limits.CustomLimits
{
    internal class SnmpCustomLimitFactory
    {
        #region Attributes

        /// <summary>
        /// Set to false at the start of GetReports and to true by Clear. Stop waits in 100 ms steps
        /// until it is true, so Stop finishes only once Clear has run after the last GetReports.
        /// </summary>
        private bool _clearToken;
        /// <summary>
        /// Counts consecutive polls that returned no answer list. CheckConnection resets it to 0 on
        /// any answer and also after it raises the "link not found" ticket.
        /// </summary>
        private int _connectionCheck;
        public Guid Id { get; set; }
        /// <summary>
        /// True while the instance is idle. CreateLimit and InsertNewUser set it to false for their
        /// whole run, CheckConnection sets it to false when the link is lost, and AddWarnLimits and
        /// CreateLimit skip their work while it is false.
        /// </summary>
        public bool IsAtWork { get; internal set; }
        /// <summary>
        /// Set to true only when AddSnmp gets through the checks, the build and the device probe
        /// with no ticket.
        /// </summary>
        public bool HasLimits { get; internal set; }
        /// <summary>
        /// Set to true by RemoveUser and by ChangeUser when the last user of a V3 device is
        /// removed.
        /// </summary>
        private bool Blocked { get; set; }
        private int CurrUser;
        private ConcurrentBag<CreateDeviceTicketDto> _newTicket;
        /// <summary>
        /// GetWarns fills this from parallel loop iterations, which is why it is a concurrent bag.
        /// AddWarnLimits returns a copy of it, and ClearLimit and Stop empty it, so warnings build
        /// up across calls until then.
        /// </summary>
        private ConcurrentBag<WarnLimitBase> _warnLimits;
        /// <summary>
        /// Filled by GetReport while GetReports runs its parallel loops. Nothing is removed between
        /// calls, so each GetReports result includes every report kept since the last Clear or
        /// Stop.
        /// </summary>
        private ConcurrentBag<BasicServiceReport> _reports;

        /// <summary>
        /// One list for each SnmpType. Init and InitSingle add a limit to the list that matches its
        /// type. SetNewWarnLimit, RemovePlan, ChangePlan and RemoveService search by limit Id in
        /// the order Get, Walk, Trap and act only on the first match.
        /// </summary>
        private List<ISnmpLimit> _currentGetLimits { get; set; }
        private List<ISnmpLimit> _currentWalkLimit { get; set; }
        private List<ISnmpLimit> _currentTrap { get; set; }
        /// <summary>
        /// The OIDs the device reported in the last GetAllVariables call that stored its result.
        /// Converting null gives an empty Memory, so IsEmpty is true until a probe succeeds, and
        /// InitSingle uses that to decide whether to probe first. TryFind searches this list.
        /// </summary>
        private Memory<string> variablesMib = null;
        /// <summary>
        /// Chooses how MakeGet, MakeWalk and MakeTraps authenticate. V3 loops over the usable users
        /// in _users; any other version sends one community request with no security. It is null
        /// until AddSnmp sets it, and InitSingle can change it to the version the device actually
        /// answered.
        /// </summary>
        public VersionCode? Version { get; set; }
        // signals cancel to running task
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Most raises pass null as the sender and a single ticket as the argument. AddWarnLimits
        /// is the exception: it passes its list of tickets as the sender and null as the argument,
        /// so handlers must check both.
        /// </summary>
        public event EventHandler<CreateDeviceTicketDto> NewTicket;

        /// <summary>
        /// Every request parses this with IPAddress.Parse, so it must hold a literal IP address,
        /// not a host name. ChangeLink replaces it only after the new address has returned a
        /// non-empty variable list.
        /// </summary>
        public string DeviceLink;
        private Guid _deviceId;

        /// <summary>
        /// Stays null until Init succeeds; after that it is the list object that came with the
        /// configuration. InsertNewUser, ChangeLink, the Make methods and ChangeUser loop over it
        /// without a null check, so AddSnmp has to have succeeded before any of them is called.
        /// </summary>
        private List<SnmpUserData> _users;
        #endregion

        #region Init

        /// <summary>
        /// Starts idle, with empty limit lists and bags. Version, _users and the OID cache are left
        /// unset until AddSnmp runs.
        /// </summary>
        internal SnmpCustomLimitFactory(Guid deviceId,string devicelink)
        {
            IsAtWork = true;
            HasLimits = false;
            Blocked = false;
            _cancellationTokenSource = new CancellationTokenSource();
            _newTicket = new ConcurrentBag<CreateDeviceTicketDto>();
            _warnLimits = new ConcurrentBag<WarnLimitBase>();
            _reports = new ConcurrentBag<BasicServiceReport>();
            _currentGetLimits = new List<ISnmpLimit>();
            _currentWalkLimit = new List<ISnmpLimit>();
            _currentTrap = new List<ISnmpLimit>();
            _clearToken = false;
            _deviceId = deviceId;
            DeviceLink = devicelink;
        }

        /// <summary>
        /// Calls RemoveOld on every limit. Each non-empty list gets its own task, in which its
        /// limits run one after another, and the three tasks run side by side. When all lists are
        /// empty, Task.WhenAll receives no tasks and completes at once.
        /// </summary>
        internal async Task RemoveBags()
        {
            List<Task> tasks = new List<Task>();
            if (_currentGetLimits.Count > 0)
            {
                tasks.Add(RemoveBag(_currentGetLimits));
            }
            if (_currentWalkLimit.Count > 0)
            {
                tasks.Add(RemoveBag(_currentWalkLimit));
            }
            if (_currentTrap.Count > 0)
            {
                tasks.Add(RemoveBag(_currentTrap));
            }
            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Awaits each limit before starting the next, so RemoveOld calls within one list never
        /// overlap.
        /// </summary>
        private async Task RemoveBag(List<ISnmpLimit> current)
        {
            for (int start = 0; start < current.Count; start++)
            {
                await current[start].RemoveOld();
            }
        }


        #endregion


        #region Checking
        /// <summary>
        /// Merges an incoming user list into _users by UserName, then drops every user that is not
        /// usable. Example: stored [a, b], incoming [b', c] gives b updated from b', c appended and
        /// a kept, and the cleanup then removes whichever of them IsTransformed rejects. IsAtWork
        /// stays false for the whole merge and is set back to true at the end.
        /// </summary>
        internal async Task InsertNewUser(List<SnmpUserData> data)
        {
            IsAtWork = false;
            bool isShouldSendTicket = true;
            // IsAtWork is already false during this one-second pause, so a CreateLimit or
            // AddWarnLimits call that starts now does nothing.
            await Task.Delay(1000);
            for (var controlUser = 0; controlUser < data.Count; controlUser++)
            {
                var isFound = false;
                for (var user = 0; user < _users.Count; user++)
                {
                    // Users match by exact, case-sensitive UserName equality. When two incoming
                    // entries share a name, the second one updates the same stored user again.
                    if (_users[user].UserName == data[controlUser].UserName)
                    {
                        if (_users[user].PfType != data[controlUser].PfType)
                        {
                            _users[user].PfType = data[controlUser].PfType;
                            _users[user].GetCanBeTransformed(true);
                        }

                        if (_users[user].Phrase != data[controlUser].Phrase)
                        {
                            _users[user].Phrase = data[controlUser].Phrase;
                            _users[user].GetCanBeTransformed(true);
                        }

                        if (_users[user].Pwd != data[controlUser].Pwd)
                        {
                            // The changed password is taken over; the user stays usable only when
                            // it decrypts.
                            _users[user].Pwd = data[controlUser].Pwd;
                            bool convert = false;
                            byte[] check = null;
                            try
                            {
                                // A value that is not valid Base64 is logged and leaves check
                                // null, so convert stays false and the user is marked unusable
                                // below.
                                check = Convert.FromBase64String(data[controlUser].Pwd);
                            }
                            catch (Exception ex)
                            {
                                GlobalData.logger.LogError("InsertNewUser convert ex" + ex.Message);
                            }
                            // An empty byte array skips decryption as well, which also leaves the
                            // user marked unusable.
                            if (check != null && check.Length > 0)
                            {
                                try
                                {
                                    // The decrypted text is thrown away. The call only shows
                                    // whether the new value can be read (null when it cannot).
                                    convert = Utils.DecryptKey(check, "AgentDeviceKey") != null;
                                }
                                catch (Exception ex)
                                {
                                    GlobalData.logger.LogError("InsertNewUser convert ex" + ex.Message);
                                }
                            }

                            _users[user].GetCanBeTransformed(convert);
                        }

                        isFound = true;
                        break;
                    }
                }

                // The incoming object itself is appended, with its own transform state, and the
                // cleanup loop below decides whether it stays.
                if (!isFound)
                {
                    _users.Add(data[controlUser]);
                }
            }

            // Removing at i shifts the next user down into slot i, which is looked at next.
            for (var i = 0; i < _users.Count; i++)
            {
                if (!_users[i].IsTransformed())
                {
                    _users.RemoveAt(i--);
                    continue;
                }

                // A ticket is raised only when no usable user is left in the list.
                isShouldSendTicket = false;
            }

            // True only when the cleanup left no usable user. That includes an empty incoming list
            // combined with an already empty _users.
            if (isShouldSendTicket)
            {
                NewTicket?.Invoke(null, CreateTicket.Trasform(_deviceId, DeviceLink, "userssnmp null"));
            }
            // Set back to true only when the merge gets through without throwing.
            IsAtWork = true;
        }

        /// <summary>
        /// Tries to move the device to a new address. On success it stores the new OID list and the
        /// new DeviceLink and returns null. On any failure it returns an error text and keeps the
        /// old address and OID cache.
        /// </summary>
        internal async Task<string> ChangeLink(string devicelink)
        {
            // This local shadows the field, so a failed or empty probe leaves the cached OID list
            // as it was; this.variablesMib is written only on success.
            Memory<string> variablesMib = null;
            if (Version.Value == VersionCode.V3)
            {
                var found = false;
                for (int i = 0; i < _users.Count; i++)
                {
                    if (_users[i].IsTransformed())
                    {
                        // TransformDecr runs outside the try below, so a stored password or phrase
                        // that cannot be decoded throws out of ChangeLink.
                        var pwd = TransformDecr(_users[i].Pwd);
                        var phrase = TransformDecr(_users[i].Phrase);

                        try
                        {
                            // The request always uses the user name "Admin". A missing
                            // SnmpProvider or SnmpPrivacyProvider falls back to the enum value 1.
                            variablesMib = Methods.GetAllVariables("public",
                                new IPEndPoint(IPAddress.Parse(devicelink), 161),
                                VersionCode.V3, "Admin", pwd, phrase,
                                (SNMPV3AuthenticationProvider)(_users[i].SnmpProvider.HasValue
                                    ? (int)_users[i].SnmpProvider.Value
                                    : 1),
                                (SNMPV3PrivacyProvider)(_users[i].SnmpPrivacyProvider.HasValue
                                    ? (int)_users[i].SnmpPrivacyProvider.Value
                                    : 1), 6000);
                            // The first user whose request returns settles the result: a non-empty
                            // list means success, an empty one returns "Mib not implemented"
                            // without trying the remaining users.
                            if (!variablesMib.IsEmpty)
                            {
                                this.variablesMib = variablesMib;
                                DeviceLink = devicelink;
                                return null;
                            }
                            else
                            {
                                return "Mib not implemented";
                            }
                        }
                        catch (Exception e)
                        {
                            // A timeout means the address itself did not answer, so the remaining
                            // users are not tried.
                            if (e is HardwareLibrary.Snmp.Messaging.TimeoutException)
                            {
                                return devicelink + " link error";
                            }

                            // An ErrorException from the device marks this user unusable and the
                            // loop moves on to the next user. Any other exception is only logged
                            // and the next user is tried.
                            if (e is ErrorException)
                            {
                                _users[i].GetCanBeTransformed(false);
                            }
                            else
                            {
                                GlobalData.logger.LogError("user" + e.Message);
                            }
                        }
                    }
                }

                // The loop returns directly on every outcome that settles the result, so reaching
                // this point gives the "hasn't users" message.
                if (!found)
                {
                    return "for " + devicelink + " hasn't users";
                }

                return null;
            }

            // Versions other than V3 get a single probe with community "public" and empty
            // credentials. The message of any exception is returned as the error.
            try
            {
                variablesMib = Methods.GetAllVariables("public",
                    new IPEndPoint(IPAddress.Parse(devicelink), 161),
                    Version.Value, "Admin", "", "", SNMPV3AuthenticationProvider.MD5, SNMPV3PrivacyProvider.AES, 6000);
                if (!variablesMib.IsEmpty)
                {
                    this.variablesMib = variablesMib;
                    DeviceLink = devicelink;
                    return null;
                }
                else
                {
                    return "mib mismach";
                }
            }
            catch (Exception d)
            {
                return d.Message;
            }
        }


        /// <summary>
        /// Adds a configuration in a fixed order: CanInit checks the version and users, Init builds
        /// or re-matches the limits, then CheckSnmpBase probes the device. The first failure is
        /// raised as one NewTicket and the method stops. Limits that Init already built or replaced
        /// stay in the lists even when the probe then fails.
        /// </summary>
        internal async Task AddSnmp(SNMPLimitBase sNMPLimitBase, VersionCode? version)
        {
            // A null result means the check passed; otherwise it holds the ticket to raise.
            var checkCanInit = CanInit(sNMPLimitBase.Snmp, version);
            if (checkCanInit == null)
            {
                checkCanInit = Init(sNMPLimitBase.Id, sNMPLimitBase.Snmp, sNMPLimitBase.Snmps, version);
                if (checkCanInit == null)
                {
                    // version.Value cannot throw here, because CanInit already returned a ticket
                    // when version was null.
                    Version = version.Value;
                    var error = await CheckSnmpBase(sNMPLimitBase);
                    if (error != null)
                    {
                        // The probe's error text becomes an "snmp" ticket, which the branch below
                        // raises.
                        checkCanInit = CreateTicket.Trasform(_deviceId, DeviceLink, error, "snmp");
                    }
                }

                if (checkCanInit != null)
                {
                    NewTicket?.Invoke(null, checkCanInit);
                    return;
                }
                else
                {
                    // IsAtWork is set back only on full success. A failed init leaves the flag as
                    // it was; from here on the device's warn limits are read.
                    IsAtWork = true;
                    HasLimits = true;
                }
            }
            else
            {
                NewTicket?.Invoke(null, checkCanInit);
            }

        }


        #endregion

        #region Ticket
        /// <summary>
        /// When the instance is idle, asks the walk limits first and then the get limits for
        /// warnings, and raises all resulting tickets as one event. Trap limits are not asked. The
        /// returned list is a snapshot of every warning collected since the last ClearLimit or
        /// Stop, including when the instance is busy and nothing new was gathered.
        /// </summary>
        internal List<WarnLimitBase> AddWarnLimits()
        {
            if (IsAtWork)
            {
                List<CreateDeviceTicketDto> tickets = new List<CreateDeviceTicketDto>();
                if (_currentWalkLimit.Count > 0)
                {
                    // GetWarns also adds each warning it finds to _warnLimits, so the snapshot
                    // returned below already contains this call's warnings.
                    var wallWarns = GetWarns(_currentWalkLimit);
                    if (wallWarns.Count > 0)
                    {
                        tickets.AddRange(wallWarns);
                    }
                }

                if (_currentGetLimits.Count > 0)
                {
                    var getWarns = GetWarns(_currentGetLimits);
                    if (getWarns.Count > 0)
                    {
                        tickets.AddRange(getWarns);
                    }
                }

                if (tickets.Count > 0)
                {
                    // The list of tickets is passed as the event sender, not as the argument.
                    NewTicket?.Invoke(tickets, null);
                }
            }
            return _warnLimits.ToArray().ToList();
        }

        #endregion

        #region CreateLimit

        /// <summary>
        /// Runs one polling round when the instance is idle and keeps IsAtWork false until the
        /// round ends. Traps and gets start together, and walks run after them.
        /// </summary>
        internal async Task CreateLimit()
        {
            if (IsAtWork)
            {
                IsAtWork = false;
                List<Task> tasks = new List<Task>();
                Task makeTask = null;
                // MakeTraps and MakeGet are started here without awaiting; the wait below is what
                // lets them run in parallel.
                if (_currentTrap.Count > 0)
                {
                    tasks.Add(MakeTraps());
                }

                if (_currentGetLimits.Count > 0)
                {
                    makeTask = MakeGet();
                    tasks.Add(makeTask);
                }

                // Task.WaitAll blocks the calling thread, not just this method, for at most 60
                // seconds before cancellation stops the wait.
                var cancellation = new CancellationTokenSource();
                cancellation.CancelAfter(new TimeSpan(0, 0, 60));
                Task.WaitAll(tasks.ToArray(), cancellation.Token);
                if (_currentWalkLimit.Count > 0)
                {
                    // isCompleted is true when there were no get limits or the get task has
                    // finished. MakeWalk calls CheckConnection only when it is true.
                    await MakeWalk(makeTask == null || makeTask.IsCompleted);
                }

                IsAtWork = true;
            }
        }

        /// <summary>
        /// Counts consecutive polls that got no answer list and raises a ticket when the link looks
        /// lost. Example: 30 null lists in a row raise the counter from 0 to 30; the 31st null
        /// raises "link not found", sets IsAtWork to false and resets the counter to 0.
        /// </summary>
        private void CheckConnection(List<Variable> variables)
        {
            if (variables == null)
            {
                // The check is >= rather than ==, so a counter that somehow passed 30 still
                // triggers the ticket.
                if (_connectionCheck >= 30)
                {
                    IsAtWork = false;
                    _connectionCheck = 0;
                    var ticked = CreateTicket.Trasform(_deviceId, DeviceLink, "link not found", "snmp");
                    NewTicket?.Invoke(null, ticked);
                }
                else
                {
                    _connectionCheck++;
                }
            }
            else
            {
                // Any list that is not null, even an empty one, counts as a live link and restarts
                // the count.
                _connectionCheck = 0;
            }

        }

        /// <summary>
        /// Asks every get and walk limit for a report, then turns all stored reports into DTOs. It
        /// also clears _clearToken, so a later Stop waits for the next Clear.
        /// </summary>
        internal async Task<List<ReportDto>> GetReports()
        {
            _clearToken = false;
            var cancellation = new CancellationTokenSource();
            cancellation.CancelAfter(new TimeSpan(0, 0, 60));
            // Parallel.ForEach calls GetReport concurrently, which is why _reports is a concurrent
            // bag. The loop below polls every 10 ms until both loop results report completion.
            var resultGet = Parallel.ForEach(_currentGetLimits, e =>
            {
                GetReport(e);
            });
            var resultWalk = Parallel.ForEach(_currentWalkLimit, e =>
            {
                GetReport(e);
            });
            while (!resultGet.IsCompleted || !resultWalk.IsCompleted)
            {
                await Task.Delay(10);
            }
            // Null entries are skipped. Each report gets the device id, the report's own Id, the
            // current time in Unix seconds and its JSON form, and is typed SnmpService when it
            // comes from a name-type limit and Service otherwise.
            return _reports.Where(y => y != null).Select(y => new ReportDto()
            {
                DeviceId = _deviceId,
                Id = y.Id,
                InsertDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                ReportJson = JsonConvert.SerializeObject(y),
                ReportType = (y.ISNameType ? ReportsType.SnmpService : ReportsType.Service)
            }).ToList();
        }

        /// <summary>
        /// Lets a waiting Stop finish and drops the stored reports, so the next GetReports returns
        /// only new ones.
        /// </summary>
        internal void Clear()
        {
            _clearToken = true;
            _reports.Clear();
        }

        /// <summary>
        /// Empties the pending-ticket bag and the collected warnings. The limits themselves are not
        /// touched.
        /// </summary>
        internal void ClearLimit()
        {
            _newTicket.Clear();
            _warnLimits.Clear();
        }


        /// <summary>
        /// Cancels the token source, waits one second, then waits until Clear has run since the
        /// last GetReports, and only then empties the warning and report bags. If Clear is never
        /// called after a GetReports, this never completes.
        /// </summary>
        internal async Task Stop()
        {
            _cancellationTokenSource.Cancel();
            await Task.Delay(1000);
            while (!_clearToken)
            {
                await Task.Delay(100);
            }

            _warnLimits.Clear();
            _reports.Clear();
        }

        #endregion

        #region Warnings
        /// <summary>
        /// Collects tickets from a list of limits in parallel. A limit with IsOnlyValue only hands
        /// over its own ticket. Any other limit is asked for its current warning: a warning stores
        /// that warning and hands over the limit's ticket if there is one, while an exception is
        /// turned into a device ticket built from the limit's ticket, or logged when the limit has
        /// none. The bag does not keep order, so the returned tickets come in no fixed order.
        /// </summary>
        private List<CreateDeviceTicketDto> GetWarns(List<ISnmpLimit> llimits)
        {
            ConcurrentBag<CreateDeviceTicketDto> ticketDtos = new ConcurrentBag<CreateDeviceTicketDto>();
            var resultWarns = Parallel.ForEach(llimits, (llimit) =>
            {
                if (!llimit.IsOnlyValue)
                {
                    WarnLimitBase getWarn = null;
                    try
                    {
                        getWarn = llimit.GetCurrentWarnLimit();
                    }
                    catch (Exception e)
                    {
                        // In this path the limit's ticket is wrapped again with
                        // CreateTicket.Trasform using the device id and link; on the warning path
                        // below it is added as it is.
                        var ticket = llimit.GetTicket();
                        if (ticket != null)
                        {
                            ticketDtos.Add(CreateTicket.Trasform(_deviceId, DeviceLink, ticket));
                        }
                        else
                        {
                            GlobalData.logger.LogError("snmpt get warnlimits" + llimit.Name + " ex:" + e.Message);
                        }
                    }

                    if (getWarn != null)
                    {
                        var ticketDto = llimit.GetTicket();
                        if (ticketDto != null)
                        {
                            ticketDtos.Add(ticketDto);
                        }

                        // The warning is stored in the instance-wide bag, not returned, and
                        // AddWarnLimits reads it from there.
                        _warnLimits.Add(getWarn);
                    }
                }
                else
                {
                    var ticketDto = llimit.GetTicket();
                    if (ticketDto != null)
                    {
                        ticketDtos.Add(ticketDto);
                    }
                }
            });
            do
            {
            } while (!resultWarns.IsCompleted);

            return ticketDtos.ToList();
        }

        /// <summary>
        /// Returns a ticket that blocks initialisation, or null. No version gives "version not
        /// found". V3 with an empty user list gives "user not found". V3 with users is passed on to
        /// IsUser. V1 and V2 always pass.
        /// </summary>
        private CreateDeviceTicketDto CanInit(List<SnmpUserData> snmp, VersionCode? version)
        {
            if (version.HasValue)
            {
                if (version.Value == VersionCode.V3 && snmp is { Count: 0 })
                {
                    return CreateTicket.Trasform(_deviceId, DeviceLink, "snmp", "user not found", version.Value);
                }

                if (version.Value == VersionCode.V3)
                {
                    List<string> errors = new List<string>();
                    return IsUser(snmp, errors);
                }

                return null;
            }

            // Without a version the polling methods cannot choose how to authenticate, so the
            // configuration is rejected here.
            return CreateTicket.Trasform(_deviceId, DeviceLink, "version not found", "snmp");
        }

        /// <summary>
        /// Passes when at least one user IsTransformed. Otherwise it returns the "user not found"
        /// ticket with the errors list, which the only caller passes in empty.
        /// </summary>
        private CreateDeviceTicketDto IsUser(List<SnmpUserData> snmp, List<string> errors)
        {
            for (var user = 0; user < snmp.Count; user++)
            {
                if (snmp[user].IsTransformed())
                {
                    return null;
                }
            }

            return CreateTicket.Trasform(_deviceId, DeviceLink, "snmp", "user not found", VersionCode.V3, errors);
        }

        #endregion

        #region Init


        /// <summary>
        /// Matches every configured entry against the limits already in the list of its type, or
        /// adds a new limit. Inform entries are skipped. When no error is left at the end, limits
        /// that were not matched again are removed and the configuration's user list replaces
        /// _users.
        /// </summary>
        private CreateDeviceTicketDto Init(Guid serviceId, List<SnmpUserData> snmp,
            List<SnmpDataWithWarnlimit> snmps, VersionCode? version)
        {
            CreateDeviceTicketDto error = null;
            // Entries are handled in configuration order, and a limit added for an earlier entry
            // can be matched by a later entry with the same Oid and Name.
            for (int i = 0; i < snmps.Count; i++)
            {
                switch (snmps[i].Type)
                {
                    case SnmpType.Inform:
                        continue;
                    case SnmpType.Walk:
                        error = CreateWalk(serviceId, snmps[i]);
                        continue;
                    case SnmpType.Trap:
                        error = CreateTrap(serviceId, snmps[i]);
                        continue;
                    case SnmpType.Get:
                        error = CreateGet(serviceId, snmps[i]);
                        break;
                }
            }

            if (error == null)
            {
                // Limits that the new config did not match again (IsNew false) are removed. A limit
                // built from the config starts as new, and TryToTransform sets IsNew on every
                // limit it does match.
                if (_currentTrap.Any(y => !y.IsNew))
                {
                    var max = _currentTrap.Where(y => !y.IsNew).ToList();
                    for (int f = 0; f < max.Count; f++)
                    {
                        _currentTrap.Remove(max[f]);
                    }
                }

                if (_currentGetLimits.Any(y => !y.IsNew))
                {
                    var max = _currentGetLimits.Where(y => !y.IsNew).ToList();
                    for (int f = 0; f < max.Count; f++)
                    {
                        _currentGetLimits.Remove(max[f]);
                    }
                }

                if (_currentWalkLimit.Any(y => !y.IsNew))
                {
                    var watalker = _currentWalkLimit.Where(y => !y.IsNew).ToList();
                    for (int f = 0; f < watalker.Count; f++)
                    {
                        _currentWalkLimit.Remove(watalker[f]);
                    }
                }


                // The user list object is taken over as it is, so later user changes act on the
                // same list the configuration passed in.
                _users = snmp;
                return null;
            }
            else
            {
                return error;
            }
        }

        /// <summary>
        /// Adds a single limit while the instance is running and returns an error text or null.
        /// When no OID list is cached yet, it first probes the device with the current Version,
        /// which must be set. A device that answers as V3 when another version was set, and has no
        /// usable user, returns "not allowed". Otherwise Version takes on the answered version.
        /// </summary>
        private async Task<string> InitSingle(Guid serviceId, SnmpDataWithWarnlimit snmps)
        {
            // TryFind below needs the cached OID list, and FindDevice fills it as a side effect of
            // the probe.
            if (variablesMib.IsEmpty)
            {
                var result = FindDevice(Version.Value, DeviceLink);
                if (result.HasValue)
                {
                    // A different answered version is only refused when it is V3 with no usable
                    // user. Any other version change is accepted and stored below.
                    if (result.Value != Version.Value)
                    {
                        if (result.Value == VersionCode.V3)
                        {
                            if (_users.All(y => !y.IsTransformed()))
                            {
                                return "not allowed";
                            }
                        }
                    }

                    Version = result.Value;
                }
                else
                {
                    return "ip not found";
                }
            }

            // Traps are not checked against the cached OID list; Get and Walk entries must appear
            // in it exactly.
            if (snmps.Type != SnmpType.Trap)
            {
                if (!TryFind(snmps.Oid))
                {
                    return "oid " + snmps.Oid + " not founded";
                }
            }

            CreateDeviceTicketDto tickedError = null;
            switch (snmps.Type)
            {
                case SnmpType.Walk:
                    tickedError = CreateWalk(serviceId, snmps);
                    break;
                case SnmpType.Trap:
                    tickedError = CreateTrap(serviceId, snmps);
                    break;
                case SnmpType.Get:
                    tickedError = CreateGet(serviceId, snmps);
                    break;
                case SnmpType.Inform:
                    break;
            }

            // Only the ticket's Description goes back to the caller; the ticket itself is not
            // raised.
            if (tickedError != null)
            {
                return tickedError.Description;
            }

            return null;
        }

        /// <summary>
        /// Re-matches a Get entry against existing get limits, or adds a new one. TryToTransform
        /// returns null with no error for a limit whose Oid or Name differs, so the scan goes on.
        /// The first match stops the scan, and a transform error is returned at once. With no
        /// match, Transformer builds a new limit; an exception or a null result returns a "can't
        /// transformed" ticket carrying the entry's Value.
        /// </summary>
        private CreateDeviceTicketDto CreateGet(Guid serviceId, SnmpDataWithWarnlimit snmps)
        {
            var normal = false;
            if (_currentGetLimits.Count > 0)
            {
                for (int i = 0; i < _currentGetLimits.Count; i++)
                {
                    var result = TryToTransform(serviceId, snmps, _currentGetLimits[i], out var error,
                        out var changed);
                    // A non-null result means this limit matched. It has been marked IsNew, so
                    // Init's cleanup keeps it.
                    if (result != null)
                    {
                        if (changed)
                        {
                            // When the value changes the limit class, the new limit takes the
                            // old one's place in the list.
                            _currentGetLimits[i] = result;
                        }

                        normal = true;
                        break;
                    }
                    else if (error != null)
                    {
                        return error;
                    }
                }
            }

            // Reached when the list was empty or nothing in it had the same Oid and Name.
            if (!normal)
            {
                ISnmpLimit snmpLimit = null;
                try
                {
                    snmpLimit = Transformer.TransformSnmpLimit(serviceId, snmps.Name, snmps.Oid, snmps.Type,
                        snmps.Value, snmps.LimitTime, snmps.ReportTime, snmps.WarnLimitDto, snmps.TimePlan);
                }
                catch (Exception e)
                {
                    // The exception is logged together with the entry's Value when there is one,
                    // and turned into a ticket instead of being rethrown.
                    GlobalData.logger.LogError("transform limit ex:" + e.Message + " " + (snmps.Value != null ? snmps.Value : ""));
                    return CreateTicket.Trasform(_deviceId, DeviceLink, "can't transformed", snmps.Value);
                }

                // A newly built limit is added to the end of the list and Init's cleanup keeps it.
                if (snmpLimit != null)
                {
                    _currentGetLimits.Add(snmpLimit);
                    return null;
                }
                return CreateTicket.Trasform(_deviceId, DeviceLink, "can't transformed", snmps.Value);
            }

            return null;
        }

        /// <summary>
        /// Applies the same matching and creation steps as CreateGet to a Trap entry, working on
        /// _currentTrap.
        /// </summary>
        private CreateDeviceTicketDto CreateTrap(Guid serviceId, SnmpDataWithWarnlimit snmps)
        {
            var normal = false;
            if (_currentTrap.Count > 0)
            {
                for (int i = 0; i < _currentTrap.Count; i++)
                {
                    var result = TryToTransform(serviceId, snmps, _currentTrap[i], out var error,
                        out var changed);
                    if (result != null)
                    {
                        if (changed)
                        {
                            _currentTrap[i] = result;
                        }

                        normal = true;
                        break;
                    }
                    else if (error != null)
                    {
                        return error;
                    }
                }
            }

            if (!normal)
            {
                ISnmpLimit snmpLimit = null;
                try
                {
                    snmpLimit = Transformer.TransformSnmpLimit(serviceId, snmps.Name, snmps.Oid, snmps.Type,
                        snmps.Value, snmps.LimitTime, snmps.ReportTime, snmps.WarnLimitDto, snmps.TimePlan);
                }
                catch (Exception e)
                {
                    GlobalData.logger.LogError("transform limit ex:" + e.Message + " " + (snmps.Value != null ? snmps.Value : ""));
                    return CreateTicket.Trasform(_deviceId, DeviceLink, "can't transformed", snmps.Value);
                }

                if (snmpLimit != null)
                {
                    _currentTrap.Add(snmpLimit);
                    return null;
                }
                return CreateTicket.Trasform(_deviceId, DeviceLink, "can't transformed", snmps.Value);
            }

            return null;
        }

        /// <summary>
        /// Applies the same matching and creation steps as CreateGet to a Walk entry, working on
        /// _currentWalkLimit.
        /// </summary>
        private CreateDeviceTicketDto CreateWalk(Guid serviceId, SnmpDataWithWarnlimit snmps)
        {
            var normal = false;
            if (_currentWalkLimit.Count > 0)
            {
                for (int i = 0; i < _currentWalkLimit.Count; i++)
                {
                    var result = TryToTransform(serviceId, snmps, _currentWalkLimit[i], out var error,
                        out var changed);
                    if (result != null)
                    {
                        if (changed)
                        {
                            _currentWalkLimit[i] = result;
                        }

                        normal = true;
                        break;
                    }
                    else if (error != null)
                    {
                        return error;
                    }
                }
            }

            if (!normal)
            {
                ISnmpLimit snmpLimit = null;
                try
                {
                    snmpLimit = Transformer.TransformSnmpLimit(serviceId, snmps.Name, snmps.Oid, snmps.Type,
                        snmps.Value, snmps.LimitTime, snmps.ReportTime, snmps.WarnLimitDto, snmps.TimePlan);
                }
                catch (Exception e)
                {
                    GlobalData.logger.LogError("transform limit ex:" + e.Message + " " + (snmps.Value != null ? snmps.Value : ""));
                    return CreateTicket.Trasform(_deviceId, DeviceLink, "can't transformed", snmps.Value);
                }

                if (snmpLimit != null)
                {
                    _currentWalkLimit.Add(snmpLimit);
                    return null;
                }
                return CreateTicket.Trasform(_deviceId, DeviceLink, "can't transformed", snmps.Value);
            }

            return null;
        }


        /// <summary>
        /// Decides whether an existing limit stands for a configuration entry. Different Oid or
        /// Name gives null with no error and changed false, so the caller keeps scanning. The same
        /// Oid, Name and Value keeps the limit as it is, marked IsNew. A different Value is handled
        /// by the branch below.
        /// </summary>
        private ISnmpLimit TryToTransform(Guid serviceId, SnmpDataWithWarnlimit snmps, ISnmpLimit snmpLimit,
            out CreateDeviceTicketDto error, out bool changed)
        {
            changed = false;
            // Both Oid and Name must be equal; two entries with the same OID but different names
            // give separate limits.
            if (snmps.Oid == snmpLimit.Oid && snmpLimit.Name == snmps.Name)
            {
                ISnmpLimit snmpLimitNew = null;
                error = null;
                // Value is compared as a string, so any change in its text, including case,
                // rebuilds the limit.
                if (snmps.Value != snmpLimit.Value)
                {
                    try
                    {
                        snmpLimitNew = Transformer.TransformSnmpLimit(serviceId, snmps.Name, snmps.Oid, snmps.Type,
                            snmps.Value, snmps.LimitTime, snmps.ReportTime, snmps.WarnLimitDto, snmps.TimePlan);
                    }
                    catch (Exception e)
                    {
                        GlobalData.logger.LogError("transform limit ex:" + e.Message + " " + (snmps.Value != null ? snmps.Value : ""));
                        error = CreateTicket.Trasform(_deviceId, DeviceLink, "can't transformed", snmps.Value);
                        return null;
                    }

                    // When the value changes but the class stays the same, the old limit is kept,
                    // takes on the new value and is marked current. Otherwise the new limit is
                    // handed back to replace it; a new value that does not transform (null) leaves
                    // the caller to build it again and report "can't transformed".
                    if (snmpLimit.GetType() == snmpLimitNew?.GetType())
                    {
                        snmpLimit.Value = snmps.Value;
                        snmpLimit.Init();
                        snmpLimit.IsNew = true;
                        return snmpLimit;
                    }

                    changed = true;
                    return snmpLimitNew;
                }

                // An unchanged Value keeps the limit with all its state; only IsNew is set, so
                // Init's cleanup does not remove it.
                snmpLimit.IsNew = true;
                return snmpLimit;
            }

            error = null;
            return null;
        }


        /// <summary>
        /// Adds a report for a limit that has one to give, unless it would repeat a stored report.
        /// A stored report for the same OID and the same kind that is a name-type report with an
        /// identical value makes the new one a duplicate. Reports from limits that are not
        /// name-type are never treated as duplicates.
        /// </summary>
        private void GetReport(ISnmpLimit snmp)
        {
            if (snmp.IsHasReport)
            {
                string res = snmp.GetReport();
                if (!string.IsNullOrEmpty(res))
                {
                    var now = DateTime.UtcNow;
                    // The scan reads the bag by position with ElementAt while other loop
                    // iterations may be adding to it.
                    var isDuplicate = false;
                    for (int i = 0; i < _reports.Count; i++)
                    {
                        var test = _reports.ElementAt(i);
                        // Task holds the OID of the limit that produced a report, so reports are
                        // compared by OID, not by limit Id.
                        if (test.Task == snmp.Oid && test.ISNameType == snmp.IsName)
                        {
                            var span = (test.DateTime - now);
                            if (span.Minutes <= 10)
                            {
                                if (test.ISNameType && test.Value == res)
                                {
                                    isDuplicate = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Each stored report keeps the time it was created, the limit's Name, Id and
                    // OID, and the report text.
                    if (!isDuplicate)
                    {
                        BasicServiceReport basicServiceReport = new BasicServiceReport();
                        basicServiceReport.Name = snmp.Name;
                        basicServiceReport.ISNameType = snmp.IsName;
                        basicServiceReport.DateTime = now;
                        basicServiceReport.Value = res;
                        basicServiceReport.Task = snmp.Oid;
                        basicServiceReport.Id = snmp.Id;
                        _reports.Add(basicServiceReport);
                    }
                }
            }
        }

        #endregion
        /// <summary>
        /// Walks every walk limit's OID and hands the answers to the limits in background tasks.
        /// For V3, each usable user is tried in turn; for other versions a single unauthenticated
        /// pass is made. Limits that got no answer are fed an empty list so their error count goes
        /// up. A limit whose ErrorCnt goes above 3 raises one ticket, and HasError then stops
        /// further tickets for that limit.
        /// </summary>
        private async Task MakeWalk(bool isCompleted)
        {
            if (Version.HasValue)
            {
                if (Version.Value == VersionCode.V3)
                {
                    // Each usable user walks the whole limit list again, unless the majority check
                    // below breaks out of the user loop.
                    for (var user = 0; user < _users.Count; user++)
                    {
                        if (_users[user].IsTransformed())
                        {
                            List<Variable> answers = null;
                            // Convert.FromBase64String and DecryptKey run outside any try here, so
                            // a stored credential that cannot be decoded throws out of MakeWalk.
                            SecureString pwd =
                                CreateSecureString(Utils.DecryptKey(Convert.FromBase64String(_users[user].Pwd),
                                    "AgentDeviceKey"));
                            SecureString phrase =
                                CreateSecureString(Utils.DecryptKey(Convert.FromBase64String(_users[user].Phrase),
                                    "AgentDeviceKey"));
                            // One flag per walk limit, set for each limit whose walk returned a
                            // list for this user.
                            bool[] founded = new bool[_currentWalkLimit.Count];
                            for (int checkCnt = 0; checkCnt < _currentWalkLimit.Count; checkCnt++)
                            {
                                // Limits without an OID keep their flag false and are fed an empty
                                // list below.
                                if (_currentWalkLimit[checkCnt].GetOid() != null)
                                {
                                    try
                                    {
                                        answers = Methods.Walk(new Oid(_currentWalkLimit[checkCnt].Oid), "public",
                                            new IPEndPoint(IPAddress.Parse(DeviceLink), 161), VersionCode.V3,
                                            WalkMode.Default,
                                            SNMPV3Security.AuthPriv,
                                            string.IsNullOrEmpty(_users[user].UserName) ? "Admin" : _users[user].UserName,
                                            pwd,
                                            phrase, 6000,
                                            (SNMPV3AuthenticationProvider)(_users[user].SnmpProvider.HasValue
                                                ? (int)_users[user].SnmpProvider.Value
                                                : 1),
                                            (SNMPV3PrivacyProvider)(_users[user].SnmpPrivacyProvider.HasValue
                                                ? (int)_users[user].SnmpPrivacyProvider.Value
                                                : 1));
                                    }
                                    catch (Exception e)
                                    {
                                        // Every exception marks the user unusable and ends this
                                        // user's walks; UnauthorizedAccessException is just the
                                        // one that is not logged. The majority check below still
                                        // runs with the flags set so far.
                                        if (!(e is UnauthorizedAccessException))
                                        {
                                            GlobalData.logger.LogError("user null");
                                            _users[user].GetCanBeTransformed(false);
                                            break;
                                        }
                                        _users[user].GetCanBeTransformed(false);
                                        break;
                                    }

                                    // For V3 any list that is not null counts as found, even an
                                    // empty one; StartNew(true) is called before the limit
                                    // consumes it.
                                    if (answers != null)
                                    {
                                        _currentWalkLimit[checkCnt].StartNew(true);
                                        // The task works on this limit and its own answers, not on
                                        // the loop variables, which move on before it runs.
                                        var limit = _currentWalkLimit[checkCnt];
                                        var answered = answers;
                                        Task.Factory.StartNew(async () =>
                                        {
                                            await limit.ConsumeLimit(answered);
                                            if (limit.ErrorCnt > 3 &&
                                                !limit.HasError)
                                            {
                                                limit.HasError = true;
                                                var ticket = CreateTicket.Trasform(_deviceId, DeviceLink,
                                                    "oid not in result| Walk",
                                                    limit.Oid, limit.WarnLimitList,
                                                    limit.Value);
                                                NewTicket?.Invoke(null, ticket);
                                            }
                                        });
                                        founded[checkCnt] = true;
                                    }
                                    else
                                    {
                                        // A null answer marks the current user unusable, but the
                                        // loop still walks the remaining limits with the same
                                        // user.
                                        _currentWalkLimit[checkCnt].StartNew(false);
                                        _users[user].GetCanBeTransformed(false);
                                    }
                                }
                            }

                            // Strictly fewer found than missing ends the user loop, optionally
                            // after a connection check. Example: 3 limits with 1 found and 2
                            // missing gives 1 < 2, so the user loop stops and the missing limits
                            // are not fed empty lists. 2 found and 2 missing gives 2 < 2, which is
                            // false, so the missing ones are fed and the next user is tried.
                            if (founded.Count(y => y) < founded.Count(y => !y))
                            {
                                if (isCompleted)
                                {
                                    Task.Factory.StartNew(() => { CheckConnection(answers); });
                                }

                                break;
                            }

                            // Each missing limit consumes an empty list, which is how ErrorCnt
                            // builds up towards the "oid not found| Walk" ticket.
                            for (var fnd = 0; fnd < founded.Length; fnd++)
                            {
                                if (!founded[fnd])
                                {
                                    var limit = _currentWalkLimit[fnd];
                                    Task.Factory.StartNew(async () =>
                                    {
                                        await limit.ConsumeLimit(new List<Variable>());
                                        if (limit.ErrorCnt > 3 && !limit.HasError)
                                        {
                                            limit.HasError = true;
                                            var ticket = CreateTicket.Trasform(_deviceId, DeviceLink,
                                                "oid not found| Walk",
                                                limit.Oid, limit.WarnLimitList,
                                                limit.Value);
                                            NewTicket?.Invoke(null, ticket);
                                        }
                                    });
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Versions other than V3 walk once with community "public" and no security,
                    // using the default providers.
                    bool[] founded = new bool[_currentWalkLimit.Count];
                    List<Variable> answers = null;
                    for (int checkCnt = 0; checkCnt < _currentWalkLimit.Count; checkCnt++)
                    {
                        if (_currentWalkLimit[checkCnt].GetOid() != null)
                        {
                            // Any exception stops the walk loop, so the limits not yet walked keep
                            // their flag false and are fed empty lists below.
                            try
                            {
                                answers = Methods.Walk(new Oid(_currentWalkLimit[checkCnt].Oid), "public",
                                    new IPEndPoint(IPAddress.Parse(DeviceLink), 161), Version.Value,
                                    WalkMode.Default,
                                    SNMPV3Security.NoAuthNoPriv,
                                    "Admin", null, null, 6000,
                                    SNMPV3AuthenticationProvider.MD5, SNMPV3PrivacyProvider.AES);
                            }
                            catch (Exception)
                            {
                                break;
                            }

                            // StartNew(false) is called for every list that is not null, but only
                            // a non-empty list counts as found here, unlike in the V3 branch.
                            if (answers != null)
                            {
                                _currentWalkLimit[checkCnt].StartNew(false);
                                if (answers.Count > 0)
                                {
                                    founded[checkCnt] = true;

                                    var limit = _currentWalkLimit[checkCnt];
                                    var answered = answers;
                                    Task.Factory.StartNew(async () =>
                                    {
                                        await limit.ConsumeLimit(answered);
                                        if (limit.ErrorCnt > 3 &&
                                            !limit.HasError)
                                        {
                                            limit.HasError = true;
                                            var ticket = CreateTicket.Trasform(_deviceId, DeviceLink,
                                                "oid not in result| Walk",
                                                limit.Oid, limit.WarnLimitList,
                                                limit.Value);
                                            NewTicket?.Invoke(null, ticket);
                                        }
                                    });
                                }
                            }
                        }
                    }

                    // answers holds the result of the last walk that returned, or null when none
                    // did, and that is what CheckConnection judges.
                    if (isCompleted)
                    {
                        if (founded.Count(y => y) < founded.Count(y => !y))
                        {
                            if (isCompleted)
                            {
                                Task.Factory.StartNew(() => { CheckConnection(answers); });
                            }
                        }
                    }

                    // Unlike the V3 branch, missing limits are fed empty lists whether or not most
                    // of them were missing.
                    for (var fnd = 0; fnd < founded.Length; fnd++)
                    {
                        if (!founded[fnd])
                        {
                            var limit = _currentWalkLimit[fnd];
                            Task.Factory.StartNew(async () =>
                            {
                                await limit.ConsumeLimit(new List<Variable>());
                                if (limit.ErrorCnt > 3 &&
                                    !limit.HasError)
                                {
                                    limit.HasError = true;
                                    var ticket = CreateTicket.Trasform(_deviceId, DeviceLink,
                                        "oid not found| Walk",
                                        limit.Oid, limit.WarnLimitList,
                                        limit.Value);
                                    NewTicket?.Invoke(null, ticket);
                                }
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends one Get request that holds the OIDs of all get limits, then gives each limit the
        /// answer whose OID matches its own. A timeout or a port that stays in use raises a ticket
        /// and ends the round before any limit is fed. When no answer list comes back, only the
        /// connection counter moves and the limits are not touched.
        /// </summary>
        private async Task MakeGet()
        {
            List<Variable> variables = new List<Variable>();
            // Limits whose GetOid returns null are left out of the request but still go through
            // the matching below.
            for (int i = 0; i < _currentGetLimits.Count; i++)
            {
                var oid = _currentGetLimits[i].GetOid();
                if (oid != null)
                {
                    variables.Add(new Variable(new Oid(oid)));
                }
            }

            // Without any OID no request is sent, and CheckConnection is not called either.
            if (variables.Count > 0)
            {
                if (Version.HasValue)
                {
                    List<Variable> answers = null;
                    // Counts retries after PortInUseException; a successful request sets it back
                    // to 0.
                    int checkerPort = 0;
                    if (Version.Value == VersionCode.V3)
                    {
                        // Each usable user is asked in turn, and answers keeps the reply of the
                        // last user whose request succeeded.
                        for (int userStart = 0; userStart < _users.Count; userStart++)
                        {
                            if (_users[userStart].IsTransformed())
                            {
                                var pwd = Utils.DecryptKey(Convert.FromBase64String(_users[userStart].Pwd),
                                    "AgentDeviceKey");
                                var phrase =
                                    Utils.DecryptKey(Convert.FromBase64String(_users[userStart].Phrase),
                                        "AgentDeviceKey");
                                try
                                {
                                    answers = Methods.Get(variables, "public",
                                        new IPEndPoint(IPAddress.Parse(DeviceLink), 161), VersionCode.V3,
                                        SNMPV3Security.AuthPriv,
                                        string.IsNullOrEmpty(_users[userStart].UserName) ? "Admin" : _users[userStart].UserName,
                                        CreateSecureString(pwd),
                                        CreateSecureString(phrase), 6000,
                                        (SNMPV3AuthenticationProvider)(_users[userStart].SnmpProvider.HasValue
                                            ? (int)_users[userStart].SnmpProvider.Value
                                            : 1),
                                        (SNMPV3PrivacyProvider)(_users[userStart].SnmpPrivacyProvider.HasValue
                                            ? (int)_users[userStart].SnmpPrivacyProvider.Value
                                            : 1), false);
                                    // Resetting here gives every later user its own retries when
                                    // the port is busy.
                                    checkerPort = 0;
                                }
                                catch (Exception e)
                                {
                                    // The Get call reports a variable it cannot use through this
                                    // exception. That variable is dropped from the request and the
                                    // loop goes on with the next user.
                                    if (e is MinIndexException minIndexException)
                                    {
                                        variables.RemoveAt(minIndexException.Index);
                                    }
                                    else if (e is PortInUseException)
                                    {
                                        // Example: the first five failures each wait one second
                                        // and retry the same user while the counter rises from 0
                                        // to 5; the sixth failure, with the counter at 5, raises
                                        // "port is allways in use" and ends the round.
                                        if (checkerPort >= 5)
                                        {
                                            var ticket = CreateTicket.Trasform(_deviceId, DeviceLink,
                                                "port is allways in use");
                                            NewTicket?.Invoke(null, ticket);
                                            return;
                                        }

                                        // userStart -= 1 undoes the loop's increment, so the same
                                        // user is asked again after the wait.
                                        await Task.Delay(1000);
                                        userStart -= 1;
                                        checkerPort++;
                                    }
                                    else if (e is HardwareLibrary.Snmp.Messaging.TimeoutException)
                                    {
                                        // A timeout ends the round without CheckConnection, so the
                                        // counter for lost links does not move.
                                        var ticket = CreateTicket.Trasform(_deviceId, DeviceLink,
                                            "link not answered");
                                        NewTicket?.Invoke(null, ticket);
                                        return;
                                    }
                                    else
                                    {
                                        // Every other exception marks this user unusable; the log
                                        // entry is written for all types except
                                        // UnauthorizedAccessException.
                                        if (!(e is UnauthorizedAccessException))
                                        {
                                            GlobalData.logger.LogError("user null");
                                            _users[userStart].GetCanBeTransformed(false);
                                        }
                                        else
                                        {
                                            _users[userStart].GetCanBeTransformed(false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // first version not have any security
                        try
                        {
                            // One request for versions other than V3, with no security and the
                            // default providers.
                            answers = Methods.Get(variables, "public",
                                new IPEndPoint(IPAddress.Parse(DeviceLink), 161), Version.Value,
                                SNMPV3Security.NoAuthNoPriv,
                                "Admin", null, null, 6000,
                                SNMPV3AuthenticationProvider.MD5, SNMPV3PrivacyProvider.AES, false);
                        }
                        catch (Exception e)
                        {
                            // Here a dropped variable is not retried in this round, and any
                            // exception type not handled below leaves answers null.
                            if (e is MinIndexException minIndexException)
                            {
                                variables.RemoveAt(minIndexException.Index);
                            }
                            else if (e is PortInUseException)
                            {
                                var ticket =
                                    CreateTicket.Trasform(_deviceId, DeviceLink, "port is allways in use");
                                NewTicket?.Invoke(null, ticket);

                                return;
                            }
                            else if (e is HardwareLibrary.Snmp.Messaging.TimeoutException)
                            {
                                var ticket =
                                    CreateTicket.Trasform(_deviceId, DeviceLink, "link not answered");
                                NewTicket?.Invoke(null, ticket);
                                return;
                            }
                        }
                    }

                    // A null answers value, when no request succeeded, moves the counter towards
                    // the "link not found" ticket.
                    CheckConnection(answers);

                    // The matching below only runs for a non-empty answer list; a null or empty
                    // one leaves every limit as it is for this round.
                    if (answers is { Count: > 0 })
                    {
                        for (var lim = 0; lim < _currentGetLimits.Count; lim++)
                        {
                            var found = false;
                            // The background tasks below work on this limit, not on the loop
                            // variable, which moves on before they run.
                            var limit = _currentGetLimits[lim];
                    
                            // A limit takes the first answer whose Id, turned into a string,
                            // equals its Oid exactly. That answer is removed, so it cannot serve a
                            // second limit with the same OID.
                            for (var answer = 0; answer < answers.Count; answer++)
                            {
                                if (limit.Oid == answers[answer].Id.ToString())
                                {
                                    // The matched answer leaves the list and is what the limit
                                    // checks and consumes.
                                    var answered = new List<Variable>() { answers[answer] };
                                    limit.CheckValue(answered);
                                    answers.RemoveAt(answer);
                                    found = true;

                                    Task.Factory.StartNew(async () =>
                                    {
                                        await limit.ConsumeLimit(answered);
                                        if (limit.ErrorCnt > 3 && !limit.HasError)
                                        {
                                            limit.HasError = true;
                                            var ticket = CreateTicket.Trasform(_deviceId, DeviceLink,
                                                "oid not in result| Walk",
                                                limit.Oid, limit.WarnLimitList,
                                                limit.Value);
                                            NewTicket?.Invoke(null, ticket);
                                        }
                                    });
                                    break;
                                }
                            }

                            // A limit with no matching answer is checked and consumed with an
                            // empty list, and its ErrorCnt rising above 3 raises the "oid not
                            // found" ticket once.
                            if (!found)
                            {
                                limit.CheckValue(new List<Variable>());
                                Task.Factory.StartNew(async () =>
                                {
                                    await limit.ConsumeLimit(new List<Variable>());
                                    if (limit.ErrorCnt > 3 && !limit.HasError)
                                    {
                                        limit.HasError = true;
                                        var ticket = CreateTicket.Trasform(_deviceId, DeviceLink,
                                            "oid not found| Walk",
                                            limit.Oid, limit.WarnLimitList,
                                            limit.Value);
                                        NewTicket?.Invoke(null, ticket);
                                    }
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends a trap request for every trap limit and hands any returned list to that limit in a
        /// background task. V3 repeats this for each usable user; other versions make a single
        /// pass. A limit whose ErrorCnt goes above 3 raises one "oid not in result| Trap" ticket.
        /// </summary>
        private async Task MakeTraps()
        {
            if (Version.HasValue)
            {
                if (Version.Value == VersionCode.V3)
                {
                    foreach (var user in _users.Where(y => y.IsTransformed()))
                    {
                        List<Variable> answers = null;
                        // A user with a non-empty Phrase uses AuthPriv; without one, NoAuthNoPriv
                        // is used.
                        var sec = (user.Phrase != null && user.Phrase.Length > 0
                            ? SNMPV3Security.AuthPriv
                            : SNMPV3Security.NoAuthNoPriv);
                        // Trap requests go to port 162 with a two-second timeout, while Get and
                        // Walk use port 161 and six seconds.
                        var pwd = Utils.DecryptKey(Convert.FromBase64String(user.Pwd), "AgentDeviceKey");
                        SecureString securePwd = CreateSecureString(pwd);
                        SecureString securePhrase = CreateSecureString(user.Phrase);
                        for (int checkCnt = 0; checkCnt < _currentTrap.Count; checkCnt++)
                        {
                            var oidTrap = _currentTrap[checkCnt].GetOid();
                            // Limits with a null or empty OID are skipped and get no list at all
                            // in this round.
                            if (!string.IsNullOrEmpty(oidTrap))
                            {
                                try
                                {
                                    answers = Methods.Trap(new Oid(oidTrap), "public",
                                        new IPEndPoint(IPAddress.Parse(DeviceLink), 162), VersionCode.V3, sec,
                                        user.UserName,
                                        securePwd, securePhrase, true, 2000);
                                }
                                catch (Exception e)
                                {
                                    // Every exception marks the user unusable and stops this
                                    // user's remaining traps; the next usable user still runs them
                                    // all.
                                    if (!(e is UnauthorizedAccessException))
                                    {
                                        GlobalData.logger.LogError("user null");
                                        user.GetCanBeTransformed(false);
                                        break;
                                    }

                                    user.GetCanBeTransformed(false);
                                    break;
                                }

                                // A null answers value here leaves the limit untouched for this
                                // user.
                                if (answers != null)
                                {
                                    // The task works on this trap and its own answers, not on the
                                    // loop variables, which move on before it runs.
                                    var limit = _currentTrap[checkCnt];
                                    var answered = answers;
                                    Task.Factory.StartNew(async () =>
                                    {
                                        await limit.ConsumeLimit(answered);
                                        if (limit.ErrorCnt > 3 &&
                                            !limit.HasError)
                                        {
                                            limit.HasError = true;
                                            var ticket = CreateTicket.Trasform(_deviceId, DeviceLink,
                                                "oid not in result| Trap",
                                                limit.Oid, limit.WarnLimitList,
                                                limit.Value);
                                            NewTicket?.Invoke(null, ticket);
                                        }
                                    });
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Any exception stops the loop, so later trap limits are not asked in this
                    // round.
                    for (int checkCnt = 0; checkCnt < _currentTrap.Count; checkCnt++)
                    {
                        if (!string.IsNullOrEmpty(_currentTrap[checkCnt].GetOid()))
                        {
                            List<Variable> answers = null;
                            try
                            {
                                answers = Methods.Trap(new Oid(_currentTrap[checkCnt].Oid), "public",
                                    new IPEndPoint(IPAddress.Parse(DeviceLink), 162), Version.Value,
                                    SNMPV3Security.NoAuthNoPriv,
                                    "Admin", null, null, false, 2000);
                            }
                            catch (Exception)
                            {
                                break;
                            }

                            if (answers != null)
                            {
                                var limit = _currentTrap[checkCnt];
                                // answers is declared inside the loop body, so each task works on
                                // its own list.
                                Task.Factory.StartNew(async () =>
                                {
                                    await limit.ConsumeLimit(answers);
                                    if (limit.ErrorCnt > 3 && !limit.HasError)
                                    {
                                        limit.HasError = true;
                                        var ticket = CreateTicket.Trasform(_deviceId, DeviceLink,
                                            "oid not in result| Trap",
                                            limit.Oid, limit.WarnLimitList,
                                            limit.Value);
                                        NewTicket?.Invoke(null, ticket);
                                    }
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies a plain string into a SecureString character by character. Null or empty input
        /// returns null, which callers then pass on as the credential.
        /// </summary>
        private SecureString CreateSecureString(string pwd)
        {
            if (!string.IsNullOrEmpty(pwd))
            {
                var securePwd = new SecureString();
                foreach (var c in pwd)
                {
                    securePwd.AppendChar(c);
                }

                return securePwd;
            }

            return null;
        }

        #region SetNewValues

        /// <summary>
        /// Gives the new warn settings to the first limit with this Id, searching Get, then Walk,
        /// then Trap. An unknown Id does nothing.
        /// </summary>
        internal void SetNewWarnLimit(Guid serviceId, WarnLimitListDto res)
        {
            var currentSetting = _currentGetLimits;
            if (currentSetting != null && currentSetting.Count > 0)
            {
                for (int i = 0; i < currentSetting.Count; i++)
                {
                    if (currentSetting[i].Id == serviceId)
                    {
                        currentSetting[i].SetNewWarn(res);
                        return;
                    }
                }
            }

            var currentSetting1 = _currentWalkLimit;
            if (currentSetting1 != null && currentSetting1.Count > 0)
            {
                for (int i = 0; i < currentSetting1.Count; i++)
                {
                    if (currentSetting1[i].Id == serviceId)
                    {
                        currentSetting1[i].SetNewWarn(res);
                        return;
                    }
                }
            }

            var currentSetting2 = _currentTrap;
            if (currentSetting2 != null && currentSetting2.Count > 0)
            {
                for (int i = 0; i < currentSetting2.Count; i++)
                {
                    if (currentSetting2[i].Id == serviceId)
                    {
                        currentSetting2[i].SetNewWarn(res);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Calls RemovePlan on the first limit with this Id, searching Get, then Walk, then Trap.
        /// An unknown Id does nothing.
        /// </summary>
        internal void RemovePlan(Guid serviceId)
        {
            var currentSetting = _currentGetLimits;
            if (currentSetting != null && currentSetting.Count > 0)
            {
                for (int i = 0; i < currentSetting.Count; i++)
                {
                    if (currentSetting[i].Id == serviceId)
                    {
                        currentSetting[i].RemovePlan();
                        return;
                    }
                }
            }

            var currentSetting1 = _currentWalkLimit;
            if (currentSetting1 != null && currentSetting1.Count > 0)
            {
                for (int i = 0; i < currentSetting1.Count; i++)
                {
                    if (currentSetting1[i].Id == serviceId)
                    {
                        currentSetting1[i].RemovePlan();
                        return;
                    }
                }
            }

            var currentSetting2 = _currentTrap;
            if (currentSetting2 != null && currentSetting2.Count > 0)
            {
                for (int i = 0; i < currentSetting2.Count; i++)
                {
                    if (currentSetting2[i].Id == serviceId)
                    {
                        currentSetting2[i].RemovePlan();
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Sets the time plan on the first limit with this Id, searching Get, then Walk, then Trap.
        /// A null model is stored as it is.
        /// </summary>
        internal void ChangePlan(Guid serviceId, TimeModel res)
        {
            var currentSetting = _currentGetLimits;
            if (currentSetting != null && currentSetting.Count > 0)
            {
                for (int i = 0; i < currentSetting.Count; i++)
                {
                    if (currentSetting[i].Id == serviceId)
                    {
                        currentSetting[i].TimePlan = res;
                        return;
                    }
                }
            }

            var currentSetting1 = _currentWalkLimit;
            if (currentSetting1 != null && currentSetting1.Count > 0)
            {
                for (int i = 0; i < currentSetting1.Count; i++)
                {
                    if (currentSetting1[i].Id == serviceId)
                    {
                        currentSetting1[i].TimePlan = res;
                        return;
                    }
                }
            }

            var currentSetting2 = _currentTrap;
            if (currentSetting2 != null && currentSetting2.Count > 0)
            {
                for (int i = 0; i < currentSetting2.Count; i++)
                {
                    if (currentSetting2[i].Id == serviceId)
                    {
                        currentSetting2[i].TimePlan = res;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the stored user with this Id and always returns null. A V3 device whose user
        /// list becomes empty is flagged as blocked.
        /// </summary>
        internal async Task<string> RemoveUser(Guid userId)
        {
            if (_users != null && _users.Count > 0)
            {
                for (int i = 0; i < _users.Count; i++)
                {
                    if (_users[i].Id == userId)
                    {
                        // After a removal the index still moves on, so the user that shifted into
                        // slot i is not checked.
                        _users.Remove(_users[i]);
                        if (_users.Count == 0)
                        {
                            if (Version.HasValue)
                            {
                                if (Version.Value == VersionCode.V3)
                                {
                                    Blocked = true;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Updates or removes one stored user from a service request. When the request is blocked,
        /// the user is removed. Otherwise the request's credentials are checked, tried on the
        /// device, and stored only when the device accepts them. Returns null on success or when no
        /// user has the Id, and an error text otherwise.
        /// </summary>
        internal async Task<string> ChangeUser(Guid userId, UserServices services, VersionCode v3)
        {
            for (int i = 0; i < _users.Count; i++)
            {
                if (_users[i].Id == userId)
                {
                    // A blocked request removes the user instead of updating it; see the branch
                    // after this one.
                    if (!services.IsBlocked)
                    {
                        var reslt = "";
                        // The user name is copied at once, before the checks below, so it changes
                        // even when the new credentials are then rejected.
                        if (services.UserName != _users[i].UserName)
                        {
                            _users[i].UserName = services.UserName;
                        }

                        // An empty phrase in the request means keeping the stored one. A changed
                        // phrase has to decrypt to non-empty text, or "phrase error " is added to
                        // the result.
                        if (!string.IsNullOrEmpty(services.Phrase))
                        {
                            if (_users[i].Phrase != services.Phrase && string.IsNullOrEmpty(Utils.DecryptKey(Convert.FromBase64String(services.Phrase), "AgentDeviceKey")))
                            {
                                reslt += "phrase error ";
                            }
                        }
                        else
                        {
                            services.Phrase = _users[i].Phrase;
                        }

                        // The same rule for the password: empty keeps the stored value, and a
                        // changed value that decrypts to empty text adds "password error".
                        if (!string.IsNullOrEmpty(services.Pwd))
                        {
                            if (_users[i].Pwd != services.Pwd && !string.IsNullOrEmpty(services.Pwd) &&
                                string.IsNullOrEmpty(Utils.DecryptKey(Convert.FromBase64String(services.Pwd),
                                    "AgentDeviceKey")))
                            {
                                reslt += "password error";
                            }
                        }
                        else
                        {
                            services.Pwd = _users[i].Pwd;
                        }

                        // Providers left unset in the request keep the user's stored values, so
                        // the probe and the stored user use the same settings.
                        if (!services.SnmpPrivacyProvider.HasValue)
                        {
                            services.SnmpPrivacyProvider = _users[i].SnmpPrivacyProvider;
                        }

                        if (!services.SnmpProvider.HasValue)
                        {
                            services.SnmpProvider = _users[i].SnmpProvider;
                        }

                        // The device is only asked when both credentials passed the checks.
                        // Example: a request with an empty Phrase and a new valid Pwd probes with
                        // the stored phrase and the new password.
                        if (reslt.Length == 0)
                        {
                            try
                            {
                                // The probe uses a temporary user with no UserName. FindDeviceUser
                                // marks that temporary object usable or unusable, not the stored
                                // user, and it replaces the cached OID list.
                                FindDeviceUser(DeviceLink, new SnmpUserData()
                                {
                                    Pwd = services.Pwd,
                                    Phrase = services.Phrase,
                                    SnmpPrivacyProvider = services.SnmpPrivacyProvider,
                                    SnmpProvider = services.SnmpProvider
                                });
                            }
                            catch (Exception e)
                            {
                                if (e is HardwareLibrary.Snmp.Messaging.TimeoutException)
                                {
                                    return "ip v3 ex";
                                }

                                if (e is InvalidCastException)
                                {
                                    return services.UserName + " bug";
                                }

                                return e.Message;
                            }

                            // Reached only when the probe did not throw; only then are the new
                            // credentials and providers stored.
                            _users[i].Pwd = services.Pwd;
                            _users[i].Phrase = services.Phrase;
                            _users[i].SnmpPrivacyProvider = services.SnmpPrivacyProvider;
                            _users[i].SnmpProvider = services.SnmpProvider;
                            return null;
                        }

                        return reslt;
                    }

                    // Blocked is set only when the removal leaves the list empty on a V3 device.
                    _users.Remove(_users[i]);
                    if (_users.Count == 0)
                    {
                        if (Version.Value == VersionCode.V3)
                        {
                            Blocked = true;
                        }
                    }

                    return null;
                }
            }
            return null;
        }
        /// <summary>
        /// Removes the first limit with this Id, searching Get, then Walk, then Trap. Returns true
        /// when limits remain in any list afterwards. Example: removing the last get limit while
        /// one walk limit exists returns true. Removing the only limit left, or an Id that matches
        /// nothing, returns false.
        /// </summary>
        internal bool RemoveService(Guid serviceId)
        {
            var currentSetting = _currentGetLimits;
            if (currentSetting != null && currentSetting.Count > 0)
            {
                for (int i = 0; i < currentSetting.Count; i++)
                {
                    if (currentSetting[i].Id == serviceId)
                    {
                        _currentGetLimits.RemoveAt(i);

                        // The result reports whether the device still has limits of any kind, not
                        // only limits in the list the removal came from.
                        if (_currentGetLimits.Count > 0 || _currentWalkLimit.Count > 0 || _currentTrap.Count > 0)
                        {
                            return true;
                        }
                        return false;
                    }
                }
            }

            var currentSetting1 = _currentWalkLimit;
            if (currentSetting1 != null && currentSetting1.Count > 0)
            {
                for (int i = 0; i < currentSetting1.Count; i++)
                {
                    if (currentSetting1[i].Id == serviceId)
                    {
                        _currentWalkLimit.RemoveAt(i);
                        if (_currentGetLimits.Count > 0 || _currentWalkLimit.Count > 0 || _currentTrap.Count > 0)
                        {
                            return true;
                        }
                        return false;
                    }
                }
            }

            var currentSetting2 = _currentTrap;
            if (currentSetting2 != null && currentSetting2.Count > 0)
            {
                for (int i = 0; i < currentSetting2.Count; i++)
                {
                    if (currentSetting2[i].Id == serviceId)
                    {
                        _currentTrap.RemoveAt(i);
                        if (_currentGetLimits.Count > 0 || _currentWalkLimit.Count > 0 || _currentTrap.Count > 0)
                        {
                            return true;
                        }
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// value true adds a new limit through InitSingle. value false updates the first limit with
        /// this Id through ChangeLimit, searching Get, then Walk, then Trap. value null removes
        /// limits with this Id from all three lists. Error texts come back from InitSingle and
        /// ChangeLimit; removal always returns null.
        /// </summary>
        internal async Task<string> ChangeSnmpServiceSetting(Guid serviceId, SnmpDataWithWarnlimit limit, bool? value)
        {
            if (value.HasValue && value.Value)
            {
                var creatout = await InitSingle(serviceId, limit);
                return creatout == null ? null : creatout;
            }
            else
            {
                var currentSetting = _currentGetLimits;
                if (currentSetting != null && currentSetting.Count > 0)
                {
                    for (int i = 0; i < currentSetting.Count; i++)
                    {
                        if (currentSetting[i].Id == serviceId)
                        {
                            // Any value here is false, because true was handled above, so a match
                            // is updated rather than removed.
                            if (value.HasValue)
                            {
                                return await ChangeLimit(currentSetting[i], limit);
                            }

                            // The loop goes on after RemoveAt, so the search continues through the
                            // rest of this list and the other lists.
                            _currentGetLimits.RemoveAt(i);
                        }
                    }
                }

                var currentSetting1 = _currentWalkLimit;
                if (currentSetting1 != null && currentSetting1.Count > 0)
                {
                    for (int i = 0; i < currentSetting1.Count; i++)
                    {
                        if (currentSetting1[i].Id == serviceId)
                        {
                            if (value.HasValue)
                            {
                                return await ChangeLimit(currentSetting1[i], limit);
                            }

                            _currentWalkLimit.RemoveAt(i);
                        }
                    }
                }

                var currentSetting2 = _currentTrap;
                if (currentSetting2 != null && currentSetting2.Count > 0)
                {
                    for (int i = 0; i < currentSetting2.Count; i++)
                    {
                        if (currentSetting2[i].Id == serviceId)
                        {
                            if (value.HasValue)
                            {
                                return await ChangeLimit(currentSetting2[i], limit);
                            }

                            _currentTrap.RemoveAt(i);
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Applies changed settings to an existing limit, step by step. When the new OID is not in
        /// the cached list, "not found" is returned, but the warn-list step before it has already
        /// been applied.
        /// </summary>
        private async Task<string> ChangeLimit(ISnmpLimit snmpLimit, SnmpDataWithWarnlimit limit)
        {
            // A null warn list clears the limit's list and resets CurrentReportLimit to 0.
            if (limit.WarnLimitDto == null)
            {
                snmpLimit.WarnLimitList = limit.WarnLimitDto;
                snmpLimit.CurrentReportLimit = 0;
            }
            else if (limit.WarnLimitDto.Id != Guid.Empty)
            {
                // Warn levels are sorted by ascending Level before they are stored. A warn list
                // whose Id is Guid.Empty is not stored here, though SetNewWarn below still gets
                // it.
                limit.WarnLimitDto.WarnLimit =
                    limit.WarnLimitDto.WarnLimit.OrderBy(y => y.Level).ToList();
                snmpLimit.WarnLimitList = limit.WarnLimitDto;
            }

            // A new OID is accepted only if the cached OID list contains it.
            if (limit.Oid != snmpLimit.Oid)
            {
                if (TryFind(limit.Oid))
                {
                    snmpLimit.Oid = limit.Oid;
                }
                else
                {
                    return "not found";
                }
            }

            // A changed Value is stored and the limit runs Init again, as TryToTransform does when
            // the value changes but the limit class stays the same.
            if (limit.Value != snmpLimit.Value)
            {
                snmpLimit.Value = limit.Value;
                snmpLimit.Init();
            }

            // LimitTime is nullable, and a null never satisfies > -1. A value of 0 or more that
            // differs from the current one turns warnings on with that value. Null turns the limit
            // into a value-only limit with 0. A negative value leaves everything as it is.
            // Example: LimitTime 5 against a current 5 changes nothing.
            if (limit.LimitTime > -1)
            {
                if (limit.LimitTime != snmpLimit.CurrentWarnLimit)
                {
                    snmpLimit.IsOnlyValue = false;
                    snmpLimit.CurrentWarnLimit = limit.LimitTime.Value;
                }
            }
            else if (!limit.LimitTime.HasValue)
            {
                // IsOnlyValue makes GetWarns take only the limit's ticket, without asking for a
                // warning.
                snmpLimit.IsOnlyValue = true;
                snmpLimit.CurrentWarnLimit = 0;
            }

            // ReportTime follows the same rule: 0 or more and different turns reporting on, null
            // turns it off and resets it to 0, and a negative value keeps the current setting.
            if (limit.ReportTime > -1)
            {
                if (limit.ReportTime != snmpLimit.CurrentReportLimit)
                {
                    snmpLimit.IsHasReport = true;
                    snmpLimit.CurrentReportLimit = limit.ReportTime.Value;
                }
            }
            else if (!limit.ReportTime.HasValue)
            {
                snmpLimit.IsHasReport = false;
                snmpLimit.CurrentReportLimit = 0;
            }

            // A null TimePlan keeps the current plan; RemovePlan is the way to clear one.
            if (limit.TimePlan != null)
            {
                snmpLimit.TimePlan = limit.TimePlan;
            }

            // Runs after the Oid, Value and time changes, so SetNewWarn sees the limit's updated
            // state.
            if (limit.WarnLimitDto != null)
            {
                snmpLimit.SetNewWarn(limit.WarnLimitDto);
            }

            return null;
        }


        #endregion
        /// <summary>
        /// True while any of the three lists holds a limit.
        /// </summary>
        internal bool Count()
        {
            return _currentGetLimits.Count > 0 || _currentWalkLimit.Count > 0 || _currentTrap.Count > 0;
        }

        #region Users
        /// <summary>
        /// For a V3 device, returns "user notfound" when no stored user is usable. Any other
        /// version, or a null Version, returns null. The Id passed in is not used.
        /// </summary>
        internal async Task<string> ChangeUser(Guid serviceId)
        {
            if (Version.HasValue)
            {
                if (Version.Value == VersionCode.V3)
                {
                    for (int i = 0; i < _users.Count; i++)
                    {
                        if (_users[i].IsTransformed())
                        {
                            return null;
                        }
                    }

                    return "user notfound";
                }
            }

            return null;
        }
        #endregion
        /// <summary>
        /// Runs CheckSnmpBase for each configuration in order, and the first error ends the check.
        /// An error whose text contains "ip " is returned as it is. When none fails, the result is
        /// null.
        /// </summary>
        internal async Task<string> CheckSnmp(List<SNMPLimitBase> snmps)
        {
            string errorVice = "";
            for (int n = 0; n < snmps.Count; n++)
            {
                var error = await CheckSnmpBase(snmps[n]);
                if (error != null)
                {
                    // CheckSnmpBase's own address-related errors contain "ip " (for example "ip v3
                    // ex"), and those are passed through unchanged.
                    if (error.Contains("ip "))
                    {
                        return error;
                    }

                    return errorVice;
                }
            }

            return !string.IsNullOrEmpty(errorVice) ? errorVice : null;
        }

        /// <summary>
        /// Checks one configuration against the device and returns an error text or null.
        /// FindDevice probes with the requested version, and as a side effect fills the cached OID
        /// list that Founded uses below. When the device answers with a different version,
        /// snmp.Type is changed to match, so the caller's object is modified. After the version is
        /// settled, every configured OID has to be present on the device.
        /// </summary>
        internal async Task<string> CheckSnmpBase(SNMPLimitBase snmp)
        {
            // A type that is not one of the three SNMP types counts as V1.
            var version = GetVersion(snmp.Type);
            // A null result means that neither the requested version nor any fallback answered and
            // the address did not time out on ping, or that a V3 request found nothing.
            var result = FindDevice(version, DeviceLink);
            if (result.HasValue)
            {
                // For V3 with users, at least one eligible user must pass FindAnswers; a V3
                // configuration without users skips that check.
                if (version == result.Value)
                {
                    // check users
                    if (result.Value == VersionCode.V3 && snmp.Snmp.Count > 0)
                    {
                        string r;
                        if ((r = FindAnswers(DeviceLink, snmp.Snmp)) != null)
                        {
                            return r;
                        }
                    }
                }
                else if (result.Value == VersionCode.V3)
                {
                    // A V3 answer to a configuration that asked for another version is accepted
                    // only when the configuration carries users.
                    if (snmp.Snmp != null && snmp.Snmp.Count > 0)
                    {
                        string r;
                        // As in the branch above, a user that answers (null) switches the type to
                        // V3 before the OID check; any other result is returned as the error.
                        if ((r = FindAnswers(DeviceLink, snmp.Snmp)) == null)
                        {
                            snmp.Type = SetVersion(result.Value);
                        }
                        else
                        {
                            return r;
                        }
                    }
                    else
                    {
                        // users not found but all atributes was required
                        return "users not found for version 3";
                    }
                }
                else
                {
                    // version 1,2 found for v3 attribute
                    snmp.Type = SetVersion(result.Value);
                    version = result.Value;
                }

                // Founded returns the indexes of configured OIDs that are not in the cached list;
                // any index fails the check.
                var result1 =
                    Founded(snmp.Snmps.Select(y => y.Oid)
                        .ToList()); // search oid in device, if doesn't match, then return array of missing oid index 
                if (result1 is { Length: > 0 })
                {
                    string returnString = "";
                    for (int i = 0; i < result1.Length; i++)
                    {
                        // The whole entry is concatenated here, so the message shows whatever
                        // ToString gives for it.
                        returnString += "oid " + snmp.Snmps[result1[i]] + " not existed." + Environment.NewLine;
                    }

                    return returnString;
                }

                return null;
            }

            // "timeout exception" covers every case where FindDevice returned null.
            return "timeout exception";
        }


        /// <summary>
        /// Maps the configuration type to an SNMP version. Anything other than SNMPV3 or SNMPV2
        /// becomes V1.
        /// </summary>
        private VersionCode GetVersion(ArtOfProgrammingType type)
        {
            switch (type)
            {
                case ArtOfProgrammingType.SNMPV3:
                    return VersionCode.V3;
                case ArtOfProgrammingType.SNMPV2:
                    return VersionCode.V2;
                case ArtOfProgrammingType.SNMPV1:
                    return VersionCode.V1;
                default:
                    return VersionCode.V1;
            }
        }

        /// <summary>
        /// Maps a version back to the configuration type. V2 and V2U both become SNMPV2, and
        /// anything not listed becomes SNMPV1.
        /// </summary>
        private ArtOfProgrammingType SetVersion(VersionCode value)
        {
            switch (value)
            {
                case VersionCode.V3:
                    return ArtOfProgrammingType.SNMPV3;
                case VersionCode.V2U:
                    return ArtOfProgrammingType.SNMPV2;
                case VersionCode.V2:
                    return ArtOfProgrammingType.SNMPV2;
                default:
                    return ArtOfProgrammingType.SNMPV1;
            }
        }

        /// <summary>
        /// Probes the device with the given version using community "public", user "Admin" and
        /// empty credentials, and returns that version when the call does not throw. The returned
        /// list replaces the OID cache even when it is empty. Any exception hands the search over
        /// to FindNew.
        /// </summary>
        internal VersionCode? FindDevice(VersionCode version, string ip)
        {
            try
            {
                // Port 161 and a six-second timeout match the polling requests.
                variablesMib = Methods.GetAllVariables("public",
                    new IPEndPoint(IPAddress.Parse(ip), 161),
                    version, "Admin", "", "", SNMPV3AuthenticationProvider.MD5, SNMPV3PrivacyProvider.AES, 6000);
                return version;
            }
            catch (Exception)
            {
                return FindNew(version, ip);
            }
        }

        /// <summary>
        /// Searches for another version the device answers. A ping that times out after ten seconds
        /// ends the search with null; any other ping status lets it go on.
        /// </summary>
        private VersionCode? FindNew(VersionCode version, string ip)
        {
            Ping ping = new Ping();
            PingReply reply = ping.Send(ip, 10000);
            // Only IPStatus.TimedOut stops here; other failed statuses still go on to the probes
            // below.
            if (reply.Status == IPStatus.TimedOut)
            {
                return null;
            }

            // Example: a failed V2 probe goes on to V1 and then V2U. A failed V3 probe tries all
            // three.
            List<VersionCode> codes = new List<VersionCode>()
                { VersionCode.V1, VersionCode.V2, VersionCode.V2U };
            // The version the first probe already failed with is not asked again; the first of
            // the others that the device answers is returned.
            codes = codes.Except(new List<VersionCode>() { version }).ToList();
            foreach (var code in codes)
            {
                try
                {
                    variablesMib = Methods.GetAllVariables("public",
                        new IPEndPoint(IPAddress.Parse(ip), 161),
                        code, "Admin", "", "", SNMPV3AuthenticationProvider.MD5, SNMPV3PrivacyProvider.AES, 6000);
                    return code;
                }
                catch
                {
                }
            }

            // When none of the other versions answers, a reachable device that is not already
            // being tried as V3 is reported as V3. A device already asked for V3 yields null, and
            // callers treat that as "ip not found" or a timeout.
            if (version != VersionCode.V3)
            {
                return VersionCode.V3;
            }

            return null;
        }

        /// <summary>
        /// Returns the positions in vars of OIDs that are not in the cached list. Example: ["a",
        /// "b", "c"] with only "b" missing returns [1]; when nothing is missing, an empty array.
        /// </summary>
        private int[] Founded(List<string> vars)
        {
            List<int> founded = new List<int>();
            for (int i = 0; i < vars.Count; i++)
            {
                if (!TryFind(vars[i]))
                {
                    founded.Add(i);
                }
            }

            return founded.ToArray();
        }

        /// <summary>
        /// A linear search for an exact, case-sensitive match in the cached OID list. An empty or
        /// never-filled cache always gives false.
        /// </summary>
        private bool TryFind(string snmpData)
        {
            for (int i = 0; i < variablesMib.Length; i++)
            {
                if (variablesMib.Span[i] == snmpData)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries the V3 users on the device and returns null when at least one succeeds. Only users
        /// with an empty name or the name "admin", in any case, are tried; all others are ignored.
        /// The first timeout ends the search with "ip v3 ex".
        /// </summary>
        internal string FindAnswers(string ip, List<SnmpUserData> datas)
        {
            // if atleast 1 credit will be resulting in variables
            var isFund = false;
            var reslt = "";
            for (int n = 0; n < datas.Count; n++)
            {
                // ToLower uses the current culture for the comparison; a null name is caught by
                // the IsNullOrEmpty check first.
                if ((string.IsNullOrEmpty(datas[n].UserName) || datas[n].UserName.ToLower() == "admin"))
                {
                    try
                    {
                        FindDeviceUser(ip, datas[n]);
                        isFund = true;
                    }
                    catch (Exception e)
                    {
                        // A timeout means the address did not answer, so no further user is tried.
                        if (e is HardwareLibrary.Snmp.Messaging.TimeoutException)
                        {
                            return "ip v3 ex";
                        }
                        else
                        {
                            // FindDeviceUser throws InvalidCastException when the credentials
                            // cannot be decrypted, and that adds "<name> bug" to the result.
                            if (e is InvalidCastException)
                            {
                                reslt += datas[n].UserName + " bug";
                            }
                            else
                            {
                                reslt += reslt;
                            }
                        }
                    }
                }
            }

            // When no eligible user succeeded, reslt is returned, and CheckSnmpBase treats any
            // non-null text, even an empty one, as a failure.
            if (isFund)
            {
                return null;
            }
            else
            {
                return reslt;
            }
        }

        /// <summary>
        /// Decrypts one user's credentials and probes the device with them as V3, marking the user
        /// usable when the device returns a non-empty OID list. Every failure is thrown to the
        /// caller. The cached OID list is replaced by the probe result, even when that result is
        /// empty.
        /// </summary>
        private void FindDeviceUser(string ip, SnmpUserData datas)
        {
            string pwdelement = null;
            string phraseElement = null;
            try
            {
                // The password is required: a null decrypt result throws InvalidCastException, and
                // errors from TransformDecr are rethrown.
                pwdelement = TransformDecr(datas.Pwd);
                if (pwdelement != null) // v skutocnosti nie je Decrypt ak je null je problem
                {
                    // The phrase is optional. Once present, it must decrypt, or
                    // InvalidCastException is thrown.
                    if (datas.Phrase != null)
                    {
                        try
                        {
                            phraseElement = TransformDecr(datas.Phrase);
                        }
                        catch (Exception e)
                        {
                            throw e;
                        }

                        if (phraseElement == null)
                        {
                            throw new InvalidCastException();
                        }
                    }
                }
                else
                {
                    throw new InvalidCastException();
                }
            }
            catch (Exception e)
            {
                throw e;
            }


            try
            {
                // The probe always uses the user name "Admin". Missing providers fall back to the
                // enum value 1.
                variablesMib = Methods.GetAllVariables("public",
                    new IPEndPoint(IPAddress.Parse(ip), 161),
                    VersionCode.V3, "Admin", pwdelement, phraseElement,
                    (SNMPV3AuthenticationProvider)(datas.SnmpProvider.HasValue ? (int)datas.SnmpProvider.Value : 1),
                    (SNMPV3PrivacyProvider)(datas.SnmpPrivacyProvider.HasValue
                        ? (int)datas.SnmpPrivacyProvider.Value
                        : 1), 6000);
                // An empty list is turned into NotImplementedException. The catch below logs it
                // and rethrows it like any other unexpected error.
                if (!variablesMib.IsEmpty)
                {
                    datas.GetCanBeTransformed(true);
                }
                else
                {
                    throw new NotImplementedException("Mib not implemented");
                }
            }
            catch (Exception e)
            {
                // Timeouts are rethrown without changing the user's state, so callers can tell an
                // unreachable address from a bad credential.
                if (e is HardwareLibrary.Snmp.Messaging.TimeoutException)
                {
                    throw e;
                }

                // An ErrorException from the device marks this user unusable before it is
                // rethrown.
                if (e is ErrorException)
                {
                    datas.GetCanBeTransformed(false);
                    throw e;
                }

                GlobalData.logger.LogError("user" + e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Decodes a stored credential from Base64 and decrypts it. Empty input bytes give null. A
        /// decode failure, including null input, is rethrown as ArgumentNullException, and a
        /// decryption failure as OperationException, each with the original message.
        /// </summary>
        private string TransformDecr(string data)
        {
            byte[] pwdelement = null;
            try
            {
                // Both invalid Base64 and a null argument end up in the catch below.
                pwdelement = Convert.FromBase64String(data);
            }
            catch (Exception e)
            {
                throw new ArgumentNullException(e.Message);
            }

            string returnData = null;
            // Only a non-empty byte array is passed to DecryptKey.
            if (pwdelement is { Length: > 0 })
            {
                try
                {
                    returnData = Utils.DecryptKey(pwdelement, "AgentDeviceKey");
                }
                catch (Exception e)
                {
                    // The original exception's type is not kept, only its message.
                    throw new OperationException(e.Message);
                }
            }
            else
            {
                return null;
            }

            return returnData;
        }
    }
}
