/*
 * Keeps one device's SSH setting, made of the users that log in, the commands to run and the limit
 * objects built from those commands, and turns it into tickets and reports. StartToConnect,
 * Restart and AddCommand fill the user and command lists. Every change to the commands or their
 * warn settings goes through AddCommands, which rebuilds the whole limit list through Transformer.
 * CreateLimit walks the active limits and raises NewTicket. A caller checks IsReportReady and then
 * calls AddReportTask, which logs in, runs each command and packs the answers into one report.
 * Every login is built by NewClient, so a set DeviceLink overrides each user's own Path.
 */
using welreTix.netcore.WebAPI;
using System;
using Newtonsoft.Json;
using Renci.SshNet;
using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects.SNMPDevice;
using welreTix.netcore.Data.Vault;
using welreTix.netcore.DeviceInfo.Limits.CustomLimits.SshLimitBase;
using welreTix.netcore.Enum;

namespace welreTix.netcore.DeviceInfo.Limits.CustomLimits
{
    class SshCustomLimitFactory
    {
        #region Atr
        /// <summary>
        /// While true, CreateLimit does nothing and IsReportReady answers false; StartToConnect
        /// sets it back to false.
        /// </summary>
        internal bool Blocked { get; set; }
        /// <summary>
        /// Raised synchronously from CreateLimit, once for each limit that yields a ticket.
        /// </summary>
        public event EventHandler<CreateDeviceTicketDto> NewTicket;

        /// <summary>
        /// StartToConnect gives SSHId and ServiceId the same id, and AddCommands copies both into
        /// every limit it builds.
        /// </summary>
        public Guid SSHId { get; internal set; }
        /// <summary>
        /// True only while CreateLimit runs; Stop also clears it.
        /// </summary>
        public bool IsBusy { get; internal set; }
        /// <summary>
        /// Host used for every login when not null; ChangeUrl sets it and puts the old value back
        /// if the login fails.
        /// </summary>
        public string DeviceLink { get; internal set; }
        public Guid ServiceId { get; internal set; }
        #endregion

        #region State
        /// <summary>
        /// How long a login may take.
        /// </summary>
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The first entry is the user for login checks and reports.
        /// </summary>
        private List<UserData> _users = new List<UserData>();
        /// <summary>
        /// The commands are the lasting setting; _limits is always rebuilt from them.
        /// </summary>
        private List<SSHDataLimit> _commands = new List<SSHDataLimit>();
        private List<ISSHLimit> _limits = new List<ISSHLimit>();
        /// <summary>
        /// Seconds between reports; null or a value of 0 or less means no report is ever due.
        /// </summary>
        private int? _reportTime;
        /// <summary>
        /// Starts at MinValue, so the first report is due as soon as the other conditions hold.
        /// </summary>
        private DateTime _lastReport = DateTime.MinValue;
        #endregion

        #region Connection

        /// <summary>
        /// Takes over an SSH setting of a device: its id, users and commands. The first user must be able to log in;
        /// otherwise the login error is thrown.
        /// </summary>
        public void StartToConnect(SSHLimitBase ssh)
        {
            // The ids and report time are set before AddCommands because every limit it builds
            // copies them.
            SSHId = ssh.Id;
            ServiceId = ssh.Id;
            _reportTime = ssh.ReportTime;
            Blocked = false;
            _users = ssh.UserData?.ToList() ?? new List<UserData>();
            AddCommands(ssh.CommandBase);
            var user = _users.FirstOrDefault();
            if (user != null)
            {
                // Only the first user is tested; if its login throws, the users and limits set
                // above stay in place.
                Login(user);
            }
        }

        /// <summary>
        /// Logs in with the user on the device (DeviceLink, else the user's Path) and out again; throws what the login
        /// throws.
        /// </summary>
        private void Login(UserData user)
        {
            // The using disposes the client even when Connect throws.
            using var client = NewClient(user);
            client.Connect();
            client.Disconnect();
        }

        private SshClient NewClient(UserData user)
        {
            // Uses password login with the stored password, on port 22 when the user gives none.
            var client = new SshClient(DeviceLink ?? user.Path, user.Port ?? 22, user.UserName, user.Pwd);
            client.ConnectionInfo.Timeout = ConnectTimeout;
            return client;
        }

        /// <summary>
        /// Adds the users that can log in; the first that cannot ends with its login error.
        /// </summary>
        public Task AddUsers(List<UserData> users)
        {
            return Task.Run(() =>
            {
                // A null list is treated as empty.
                foreach (var user in users ?? new List<UserData>())
                {
                    // Login throws before the user is stored, so a failing user is not added,
                    // users earlier in the list stay added, and later ones are not tried.
                    Login(user);
                    // An entry with the same UserName is replaced, and the new one goes to the end
                    // of the list.
                    _users.RemoveAll(y => y.UserName == user.UserName);
                    _users.Add(user);
                }
            });
        }

        public bool IsSameUser(List<UserData> users)
        {
            users ??= new List<UserData>();
            // True when the counts match and each given user has an entry with the same name,
            // password, port and path; for example, null against no stored users gives true.
            return users.Count == _users.Count && users.All(y => _users.Any(x => x.UserName == y.UserName && x.Pwd == y.Pwd && x.Port == y.Port && x.Path == y.Path));
        }

        public async Task Restart(List<UserData> users, List<SSHDataLimit> commands)
        {
            // Stop(false) keeps the commands, but AddCommands below replaces them anyway; no login
            // is tested here.
            await Stop(false);
            _users = users?.ToList() ?? new List<UserData>();
            AddCommands(commands);
        }

        /// <summary>
        /// Ends the work; with remove the commands and limits go too.
        /// </summary>
        public Task Stop(bool remove)
        {
            // No work is cancelled; only the flag and, with remove, the lists change.
            IsBusy = false;
            if (remove)
            {
                _commands.Clear();
                _limits.Clear();
            }
            return Task.CompletedTask;
        }

        public Task RemoveBag()
        {
            return Stop(true);
        }

        /// <summary>
        /// Uses the device's new address if a user can log in there; gives the login error otherwise.
        /// </summary>
        public async Task<string?> ChangeUrl(string link)
        {
            var old = DeviceLink;
            DeviceLink = link;
            // ChangeUser tests the first user against the new DeviceLink set just above.
            var error = await ChangeUser();
            if (error != null)
            {
                // A failed login restores the old address, so a bad link never stays.
                DeviceLink = old;
            }
            return error;
        }

        /// <summary>
        /// Checks that the first user can log in; null when it can, else the error.
        /// </summary>
        public Task<string> ChangeUser()
        {
            return Task.Run(() =>
            {
                var user = _users.FirstOrDefault();
                if (user == null)
                {
                    // Returned without any login attempt.
                    return "no user";
                }
                try
                {
                    Login(user);
                    return null;
                }
                catch (Exception ex)
                {
                    // The exception is returned as text rather than thrown; null means the login
                    // worked.
                    return ex.Message;
                }
            });
        }

        /// <summary>
        /// Takes the login of the service from the vault.
        /// </summary>
        public void ChangeUser(UserServices services)
        {
            // Replaces all users with one built from the service; no Port is copied and no login
            // is tested, so call ChangeUser() to check it.
            _users = new List<UserData>()
            {
                new UserData()
                {
                    Path = services.Path,
                    UserName = services.UserName,
                    Pwd = services.Pwd,
                    IsCertificate = services.IsCertificate,
                    CertName = services.CertName,
                    DomainName = services.DomainName
                }
            };
        }

        public Task<string?> RemoveUser(Guid userId)
        {
            // Only limits are removed and _users is unchanged; the next AddCommands builds limits
            // for all commands again.
            int removed = _limits.RemoveAll(y => y.UserId == userId);
            return Task.FromResult<string?>(removed > 0 ? null : "user not found");
        }

        #endregion

        #region Commands and limits

        /// <summary>
        /// Replaces the commands and makes their limits (Transformer gives none for a command it cannot use).
        /// </summary>
        public void AddCommands(List<SSHDataLimit> commands)
        {
            // Copies the list and rebuilds the limits from scratch, so any state held by the old
            // limit objects is dropped.
            _commands = commands?.ToList() ?? new List<SSHDataLimit>();
            _limits = new List<ISSHLimit>();
            foreach (var command in _commands)
            {
                // Description becomes the name, MaybeValue the value, no limit value is given and
                // the report time is passed as the report value; a command for which Transformer
                // returns null gets no limit, so _limits can be shorter than _commands.
                var limit = Transformer.TransformSShLimit(ServiceId, SSHId, command.Description, command.Command, command.MaybeValue, null, _reportTime, command.WarnLimitDto, command.Skript, command.TimePlan);
                if (limit != null)
                {
                    _limits.Add(limit);
                }
            }
        }

        public void AddCommand(SSHLimitBase ssh)
        {
            // Keeps the existing commands whose CommandId is not in the new setting, then appends
            // the new ones; for example, ids 1,2 plus new 2,3 gives 1, the new 2 and 3. A null
            // CommandBase keeps all and adds none.
            var commands = _commands.Where(y => ssh.CommandBase == null || ssh.CommandBase.All(x => x.CommandId != y.CommandId)).ToList();
            commands.AddRange(ssh.CommandBase ?? new List<SSHDataLimit>());
            AddCommands(commands);
        }

        public Task<string> ChangeServiceSettings(SSHDataLimit limit, bool value)
        {
            // Only the first command with that CommandId is removed.
            var index = _commands.FindIndex(y => y.CommandId == limit.CommandId);
            var commands = _commands.ToList();
            if (index >= 0)
            {
                commands.RemoveAt(index);
            }
            // value false takes the command out.
            if (value)
            {
                commands.Add(limit);
            }
            AddCommands(commands);
            // Always answers null; the rebuild reports no error.
            return Task.FromResult<string>(null);
        }

        /// <summary>
        /// Measures every limit and raises a ticket for each whose level rose.
        /// </summary>
        public Task CreateLimit()
        {
            if (Blocked)
            {
                return Task.CompletedTask;
            }
            IsBusy = true;
            try
            {
                // Inactive limits are skipped.
                foreach (var limit in _limits.Where(y => y.IsActivState))
                {
                    if (limit.ChangeLimitLevel() && limit.CurrWarnLimit != null)
                    {
                        // 1 is passed as the percentage argument; a ticket is raised only when
                        // IsTicket returns one.
                        var ticket = limit.IsTicket(limit.CurrWarnLimit, 1);
                        if (ticket != null)
                        {
                            // Handlers run on the caller's thread; an exception from one leaves
                            // the loop, and finally still clears IsBusy.
                            NewTicket?.Invoke(this, new CreateDeviceTicketDto()
                            {
                                Name = $"SSH limit {limit.Name} level {ticket.CurrentLevel}",
                                Description = $"{limit.Command}: {ticket.CurrentValue} on {DeviceLink}"
                            });
                        }
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
            return Task.CompletedTask;
        }

        public void SetWarn(WarnLimitListDto warn)
        {
            // Commands with no warn setting take this one too, while those with another warn Id
            // keep theirs.
            foreach (var command in _commands.Where(y => y.WarnLimitDto == null || y.WarnLimitDto.Id == warn.Id))
            {
                command.WarnLimitDto = warn;
            }
            // The rebuild is needed so that the limits pick up the new warn setting.
            AddCommands(_commands);
        }

        public List<WarnLimitBase> AddWarnLimits()
        {
            // Flattens the warn entries of every command that has them, in command order.
            return _commands.Where(y => y.WarnLimitDto?.WarnLimit != null).SelectMany(y => y.WarnLimitDto.WarnLimit).ToList();
        }

        public void ClearLimit()
        {
            foreach (var command in _commands)
            {
                command.WarnLimitDto = null;
            }
            AddCommands(_commands);
        }

        public void Clear()
        {
            // The commands stay, so the next AddCommands call brings the limits back.
            _limits.Clear();
        }

        public void RemovePlan()
        {
            ChangePlan(null);
        }

        /// <summary>
        /// Sets the plan on the commands and on the existing limits directly, with no rebuild;
        /// RemovePlan passes null to clear it.
        /// </summary>
        public void ChangePlan(TimeModel plan)
        {
            foreach (var command in _commands)
            {
                command.TimePlan = plan;
            }
            foreach (var limit in _limits)
            {
                limit.TimePlan = plan;
            }
        }

        #endregion

        #region Reports

        /// <summary>
        /// A report is due when the setting has a report time (seconds) and it has passed since the last one.
        /// </summary>
        public bool IsReportReady()
        {
            // Example: with a report time of 60, a report 59 s ago is not due, and one 60 s ago
            // is; a null report time makes the comparison false.
            return !Blocked && _reportTime > 0 && _commands.Count > 0 && _users.Count > 0 && DateTime.UtcNow - _lastReport >= TimeSpan.FromSeconds(_reportTime.Value);
        }

        /// <summary>
        /// Runs the commands on the device and reports their answers; null when the login fails.
        /// </summary>
        public Task<List<ReportDto>?> AddReportTask()
        {
            // The stamp is set before the attempt, so a failed login also waits a full interval
            // before the next try.
            _lastReport = DateTime.UtcNow;
            return Task.Run<List<ReportDto>?>(() =>
            {
                try
                {
                    // First throws when there is no user; the catch below turns that into null.
                    using var client = NewClient(_users.First());
                    client.Connect();
                    // Commands with empty text are skipped; ToList runs all of them while
                    // connected, which a lazily run Select would do only after Disconnect.
                    var answers = _commands.Where(y => !string.IsNullOrEmpty(y.Command)).Select(y =>
                    {
                        using var command = client.RunCommand(y.Command);
                        // The exit status is kept beside the trimmed output, so a failed command
                        // still shows in the report.
                        return new { y.CommandId, y.Command, Value = command.Result?.Trim(), command.ExitStatus };
                    }).ToList();
                    client.Disconnect();
                    // All answers go into one report as a JSON array.
                    return new List<ReportDto>()
                    {
                        new ReportDto()
                        {
                            DeviceId = GlobalData.DeviceId,
                            InsertDate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                            ReportType = ReportsType.Service,
                            ReportJson = JsonConvert.SerializeObject(answers)
                        }
                    };
                }
                catch (Exception ex)
                {
                    // Any failure, at login or in a command, is logged and the answers already
                    // gathered are dropped.
                    GlobalData.logger?.Error("SSH report " + DeviceLink + ": " + ex.Message);
                    return null;
                }
            });
        }

        #endregion
    }
}
