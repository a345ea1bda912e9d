/*
 * Follows /var/log/auth.log to track user sessions and power transitions. GetSessionsData replays
 * rotated and current logs from a cutoff supplied by the boot-time matcher, and Search later reads
 * only the bytes past the stored Position. Both pass each recent dated line to Transform, a state
 * machine that opens sessions on login lines, closes them on logout and session-removal lines, and
 * records shutdown, reboot and start entries in _pstates. After a Search pass, SendStates reduces
 * those entries to one On and one Off record, sends them through GlobalData.Connection and saves
 * them to an XML file that the next pass compares against.
 */
using welreTix.netcore.Data;

using welreTix.netcore.Controller.NFC;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using NLog;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers
{
    public class Auth
    {       
        /// <summary>
        /// Open sessions, at most one per user name; replaced with an empty list on shutdown and on
        /// each recorded start.
        /// </summary>
        private List<LoggedPortition> _loggedUsers = new List<LoggedPortition>();

        private List<PowerState> _states = new List<PowerState>();

        /// <summary>
        /// Byte offset into auth.log where the next Search begins.
        /// </summary>
        public long Position = 0;

        public bool AtWait { get; set; } = false;

        /// <summary>
        /// Cutoff for dated lines; Transform advances it to the time of each line it processes.
        /// </summary>
        public DateTime StartStamp { get; set; }

        /// <summary>
        /// States after which the next line that matches nothing else is taken as the system having
        /// started.
        /// </summary>
        private State[] _bootedStates = new State[]
        {
            State.ShutDown,
            State.Reboot,
        };

        /// <summary>
        /// Undefined until the first processed line, then Started, ShutDown or Reboot.
        /// </summary>
        private State _state = State.Undefined;

        /// <summary>
        /// Power entries gathered since the last send. Search clears it after SendStates, while
        /// GetSessionsData leaves its replayed entries here, so the first Search pass sends them.
        /// </summary>
        private List<PowerState> _pstates = new List<PowerState>();

        /// <summary>
        /// Raised when a session opens, and again with LoggedOut set when its removal line is seen;
        /// the sender is null.
        /// </summary>
        public event EventHandler<LoggedPortition> NewLoggedState;

        public event EventHandler<PowerState> NewPowerState;

        #region Search for data
        /// <summary>
        /// Seeks to Position, reads the file to its end and hands each line that GetDate accepts to
        /// Transform. Because the reader reaches EndOfStream, the base stream's position is then
        /// the file length, which becomes the next starting point.
        /// </summary>
        public async Task Search() {
            using (StreamReader sr = new StreamReader("/var/log/auth.log")) {
                sr.BaseStream.Position = Position;
                while (!sr.EndOfStream) {
                    var line = await sr.ReadLineAsync();
                    if (!string.IsNullOrEmpty(line)) {
                        var val = GetDate(line);
                        if (val.HasValue && (val.Value) >= StartStamp) {
                            Console.WriteLine(line);
                            Transform(line, val.Value);
                        } else {
                            if (val.HasValue) {
                                Console.WriteLine("not ");
                            }
                        }
                        
                    }
                }
                if (_pstates.Count > 0) {
                    await SendStates(_pstates);
                    _pstates.Clear();
                }
                Position = sr.BaseStream.Position;
            }
        }

        /// <summary>
        /// Takes the latest reboot, shutdown and start from _pstates, newest first by EndTime. A
        /// reboot later than the latest shutdown stands in for it, and a reboot later than the
        /// latest start stands in for that, because a reboot is both an off and an on. For example,
        /// a shutdown at t=100 and a reboot at t=105 give On and Off both stamped 105.
        /// </summary>
        private async Task SendStates(List<PowerState> pstates) {
            List<DeviceDtoWithPowerState> powerStates = new List<DeviceDtoWithPowerState>();
            var tempStates = _pstates.OrderByDescending(y => y.EndTime.Value).ToArray();
            PowerState reboot = tempStates.FirstOrDefault(y => y.Type == State.Reboot);
            PowerState shutdown = tempStates.FirstOrDefault(y => y.Type == State.ShutDown);
            PowerState starte = tempStates.FirstOrDefault(y => y.Type == State.Started);
            var oldStates = (GetStates());
            bool on = false;
            bool off = false;
            if (reboot != null) {
                if ((shutdown == null || (reboot.EndTime.HasValue && shutdown.EndTime.HasValue && reboot.EndTime.Value > shutdown.EndTime.Value)) == true)
                    shutdown = reboot;
                if ((starte == null || (starte.EndTime.HasValue && reboot.EndTime.HasValue && starte.EndTime.Value < reboot.EndTime.Value)) == true)
                    starte = reboot;
            }
            // A saved record whose Unix time is not before the new one is resent and kept in place
            // of a new record; the on and off flags stop a duplicate from being built below.
            if (oldStates != null) {
                var oldPowerStateOn = oldStates.FirstOrDefault(x => x.State == (int)PowerStateEnum.On);
                var oldPowerStateOff = oldStates.FirstOrDefault(x => x.State == (int)PowerStateEnum.Off);
                if (oldPowerStateOn != null && starte != null  && oldPowerStateOn.TimeStamp >= new DateTimeOffset(starte.EndTime.Value).ToUnixTimeSeconds()) {
                    on = true;
                    powerStates.Add(oldPowerStateOn);
                    Task.Factory.StartNew(async () => await GlobalData.Connection.SavePowerState(oldPowerStateOn, false));
                } 
                if (oldPowerStateOff != null && shutdown != null && oldPowerStateOff.TimeStamp >= new DateTimeOffset(shutdown.EndTime.Value).ToUnixTimeSeconds()) {
                    off = true;
                    powerStates.Add(oldPowerStateOff);
                    Task.Factory.StartNew(async () => await GlobalData.Connection.SavePowerState(oldPowerStateOff, false));
                }
            }
            if (starte != null || shutdown != null) {
                if (starte != null && !on) {
                    // DateTimeOffset reads the parsed time, which has an unspecified kind, as
                    // local time before converting it to Unix seconds.
                    var test = new DeviceDtoWithPowerState() { DeviceDto = GlobalData.DeviceId, State = (int)PowerStateEnum.On, TimeStamp = new DateTimeOffset(starte.EndTime.Value).ToUnixTimeSeconds() };
                    powerStates.Add(test);
                    // Sends are started without being awaited, so this method returns before they
                    // finish.
                    Task.Factory.StartNew(async () => await GlobalData.Connection.SavePowerState(test, false));
                }
                if (shutdown != null && !off) {
                    var test = new DeviceDtoWithPowerState() { DeviceDto = GlobalData.DeviceId, State = (int)PowerStateEnum.Off, TimeStamp = new DateTimeOffset(shutdown.EndTime.Value).ToUnixTimeSeconds() };
                    powerStates.Add(test);
                    Task.Factory.StartNew(async () => await GlobalData.Connection.SavePowerState(test, false));
                }
                // The saved file is replaced with only this pass's records, which the next pass
                // compares against.
                if (powerStates.Count > 0)
                    SavePowerStates(powerStates);
            }
        }

        /// <summary>
        /// Writes the list as XML and overwrites the file; errors are logged and otherwise ignored.
        /// </summary>
        private void SavePowerStates(List<DeviceDtoWithPowerState> powerStates) {
            try {
                XmlSerializer serializer = new XmlSerializer(typeof(List<DeviceDtoWithPowerState>));
                using (StreamWriter writer = new StreamWriter(GlobalData.PATH_AGENT_POWEREVENTS)) {
                    serializer.Serialize(writer, powerStates);
                }
            } catch (Exception ex) {
                GlobalData.logger.Error("SavePowerStatesLocal: " + ex);
            }

        }

        /// <summary>
        /// Returns the saved list, or null when the file is missing or cannot be deserialized.
        /// </summary>
        private List<DeviceDtoWithPowerState> GetStates() {
            List<DeviceDtoWithPowerState> powerStates = null;
            if (File.Exists(GlobalData.PATH_AGENT_POWEREVENTS)) {
                try {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<DeviceDtoWithPowerState>));
                    using (StreamReader stream = new StreamReader(GlobalData.PATH_AGENT_POWEREVENTS)) {
                        powerStates = (List<DeviceDtoWithPowerState>)serializer.Deserialize(stream);
                    }
                } catch (Exception ex) {
                    GlobalData.logger.Error("LoadPowerStatesLocal: " + ex);
                    return null;
                }
                File.Delete(GlobalData.PATH_AGENT_POWERSTATES);
            }
            return powerStates;
        }
        #endregion

        /// <summary>
        /// Polls once a second and runs Search only when AtWait was set from outside; it clears the
        /// flag first, so one request gives one pass.
        /// </summary>
        public async Task Start() {
            while (true) {
                if (AtWait) {
                    AtWait = false;
                    await Search();
                }
                await Task.Delay(1000);
            }
        }

        #region Transform

        /// <summary>
        /// Branch order matters. Login and logout lines count only while Started, removal and power
        /// lines are checked in any state, and any other line marks a start, at its own time, when
        /// the state is ShutDown, Reboot or Undefined.
        /// </summary>
        private void Transform(string line, DateTime value) {
            if (_state == State.Started && line.Contains("New session") && line.Contains(" of user ")) {
                var nameWithPoint = line.Split(" ").LastOrDefault();
                int sess;
                // For 'New session 5 of user admin.' the last word gives 'admin' once its trailing
                // dot is cut, and the number after 'New session' gives 5; a session number of 0 or
                // less is ignored.
                if (!string.IsNullOrEmpty(nameWithPoint) && int.TryParse(line.Split("New session")[1].Trim().Split(" ")[0].Trim(), out sess)) {
                    if (sess > 0) {
                        string name = nameWithPoint;
                        if (nameWithPoint[nameWithPoint.Length - 1] == '.')
                            name = nameWithPoint.Substring(0, nameWithPoint.Length - 1);
                        Console.WriteLine(_loggedUsers.All(y => y.Name != name));
                        // A user who already has an open entry gets no new one, so a second
                        // session under the same name is not tracked.
                        if (_loggedUsers.All(y => y.Name != name)) {
                            var val = new LoggedPortition() { Name = name, Logged = value, SessionsNumber = GetSession(line.Split("New session ")[1]) };
                            _loggedUsers.Add(val);
                            NewLoggedState?.Invoke(null, val);
                        }
                    }
                }
            } else if (_state == State.Started && line.Contains("session closed for user ")) {
                // The user name is all of the text after the marker, so the marker must end the
                // line.
                var name = line.Split("session closed for user ")[1];
                // Marks the first still-open entry as waiting; it is reported and dropped only
                // when the matching 'Removed session' line arrives.
                var val = _loggedUsers.FirstOrDefault(y => y.Name == name && !y.LoggedOut.HasValue && !y.AtWait.HasValue);
                if (val != null) {
                    val.LoggedOut = value;
                    val.AtWait = true;
                }
            } else if (line.Contains("Removed session")) {
                var session = GetSessFromEnd(line);
                if (session.HasValue) {
                    var val = _loggedUsers.FirstOrDefault(y => y.AtWait.HasValue && y.AtWait.Value && session.Value == y.SessionsNumber);
                    if (val != null) {
                        NewLoggedState?.Invoke(null, val);
                        _loggedUsers.Remove(val);
                    }
                }
            } else if (line.Contains("is powering down")) {
                // A shutdown also drops all open sessions without reporting them.
                _pstates.Add(new PowerState() { EndTime = value, Type = State.ShutDown });
                _loggedUsers = new List<LoggedPortition>();
                _loggedUsers = new List<LoggedPortition>();
                _state = State.ShutDown;
            } else if (line.Contains("is rebooting")) {
                // A reboot keeps open sessions until the next start clears them.
                _pstates.Add(new PowerState() { EndTime = value, Type = State.Reboot });
                _state = State.Reboot;
            } else if (_bootedStates.Contains(_state)) {
                _pstates.Add(new PowerState() { EndTime = value, Type = State.Started });
                _loggedUsers = new List<LoggedPortition>();
                _state = State.Started;
            } else if (_state == State.Undefined) {
                _pstates.Add(new PowerState() { EndTime = value, Type = State.Started });
                _loggedUsers = new List<LoggedPortition>();
                _state = State.Started;
            }
            // Lines stamped with this same second still pass, because GetDate keeps times equal to
            // the cutoff.
            StartStamp = value;
        }

        /// <summary>
        /// Parses the number after 'Removed session ' with its last character, the closing dot,
        /// removed, so 'Removed session 5.' gives 5. Returns null when nothing follows or the rest
        /// is not a number; the marker must be present, which the caller checks.
        /// </summary>
        public int? GetSessFromEnd(string data) {
            var val = data.Split("Removed session ")[1];
            if (!string.IsNullOrEmpty(val)) {
                val = val.Substring(0, val.Length - 1);
                int num;
                if (int.TryParse(val, out num))
                    return num;
                return null;
            }
            return null;
        }

        /// <summary>
        /// Reads the first word as a session number, giving 0 when the text is empty or not
        /// numeric.
        /// </summary>
        private int GetSession(string data) {
            if (!string.IsNullOrEmpty(data)) {
                int sess;
                if (int.TryParse(data.Trim().Split(" ")[0].Trim(), out sess))
                    return sess;
                return 0;
            } else
                return 0;
        }

        /// <summary>
        /// Finds a month word, day, time and following space, and parses them with 'MMM d
        /// HH:mm:ss'; because the format has no year, .NET fills in the current year. A match with
        /// fractional seconds fails that format. Returns null for lines that do not parse or are
        /// older than StartStamp.
        /// </summary>
        private DateTime? GetDate(string line) {
            string pattern = @"[a-zA-Z]+\s+[0-9]+\s[0-9]{2}:[0-9]{2}:[0-9]{2}(\.[0-9]{1,3})?\s";
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
            Match match = regex.Match(line);
            if (match.Success) {
                var dateVal = match.Value.Trim();
                DateTime dt;
                try {
                     dt = DateTime.ParseExact(match.Value.Trim(), "MMM d HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AllowInnerWhite);
                } catch {
                    return null;
                }
                if (dt >= StartStamp)
                    return dt;
                return null;
            }
            return null;
        }

        /// <summary>
        /// Seeds state from history, using the first matcher timestamp as both the file cutoff and
        /// StartStamp. Rotated files, those whose names do not end in 'auth.log', are replayed in
        /// the order returned, then the current log, whose end becomes Position for Search. Because
        /// Transform advances StartStamp, a file read after a newer one has its older lines
        /// dropped. Replay raises NewLoggedState just as live reading does.
        /// </summary>
        internal LinuxAuth GetSessionsData() {
            LinuxBootTimeMatcher matcher = new LinuxBootTimeMatcher();
            var periods = matcher.GetLastTimeStamps();
            var val2 = matcher.GetStartStamp();
            List<string> files = matcher.GetFiles("/var/log/", "auth.log", periods[0]);
            Console.WriteLine("files count " + files.Count);
            StartStamp = periods[0];
            foreach (var file in files.Where(y => !y.EndsWith("auth.log"))) {
                using (StreamReader sr = new StreamReader(file)) {
                    while (!sr.EndOfStream) {
                        var line = sr.ReadLine();
                        if (!string.IsNullOrEmpty(line)) {
                            var val = GetDate(line);
                            if (val.HasValue && val >= StartStamp) {
                                Transform(line, val.Value);
                            }
                        }
                    }
                }
            }
            using (StreamReader sr = new StreamReader("/var/log/auth.log")) {
                while (!sr.EndOfStream) {
                    var line = sr.ReadLine();
                    if (!string.IsNullOrEmpty(line)) {
                        var val = GetDate(line);
                        if (val.HasValue && val >= StartStamp) {
                            Transform(line, val.Value);
                        }
                    }
                }

                Position = sr.BaseStream.Position;
            }
            // The matcher's start stamp and its second timestamp decide which replayed power
            // entries are returned.
            return GetCurrentState(val2, periods[1]);
        }

        /// <summary>
        /// Returns no entries unless lastTimeStamp is set and lastUpState is later than it.
        /// Otherwise it returns the entries that end after lastUpState or start before
        /// lastTimeStamp.
        /// </summary>
        private LinuxAuth GetCurrentState(DateTime? lastTimeStamp, DateTime lastUpState) {
            LinuxAuth result = new LinuxAuth();
            if (lastTimeStamp.HasValue) {
                if (lastUpState > lastTimeStamp.Value) {
                    result.PowerStates = _pstates.Where(y => (y.EndTime.HasValue && y.EndTime.Value > lastUpState) || (y.StartTime.HasValue && y.StartTime.HasValue && y.StartTime.Value < lastTimeStamp.Value)).ToList();
                } else {
                    result.PowerStates = new List<PowerState>();
                }
            } else {
                result.PowerStates = new List<PowerState>();
            }
            return result;
        }

        #endregion
    }
}
