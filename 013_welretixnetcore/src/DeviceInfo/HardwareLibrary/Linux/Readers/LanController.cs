/*
 * Follows /var/log/syslog from a saved byte offset and turns network log lines into a history of
 * LanState entries. It raises NewState for some of these entries, and ErrorChanged when a network
 * shows as connected again with a different MAC. Start polls AtWait once a second and runs Search
 * when it is set. Search sends whoopsie lines to ReadState, and NetworkManager CONNECTING or
 * DISCONNECTING lines to ReadConnection or ReadDisconnection. Those methods keep pulling later
 * lines from the same reader and use Waiting and WaitofString to sleep while the file has no new
 * data, so Search resumes after whatever they consumed. CompareState and the Switch methods
 * compare each outcome with the last entries in _states to decide whether it is added.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers
{
    class LanController
    {
        /// <summary>
        /// Byte offset in syslog where the next Search resumes. It starts at 0, so the first Search
        /// reads the file from the beginning.
        /// </summary>
        long Position;
        public string Name { get; set; }
        public string MacAddress { get; set; }
        public string OsName { get; set; }
        public long DeltaTime { get; set; }
        public string BaseString { get; set; }
        /// <summary>
        /// Search skips lines whose parsed time is earlier than this value; with the default value
        /// no line is skipped.
        /// </summary>
        public DateTime StartStamp { get; set; }
        /// <summary>
        /// Raised by SwitchTrue, before NewState, when a connected outcome has the same SSID as an
        /// earlier connected one but a different MAC. The sender is always null.
        /// </summary>
        public event EventHandler<LanState> ErrorChanged;
        public event EventHandler<LanState> NewState;

        /// <summary>
        /// Request flag for Start. Start clears it before calling Search, so a request set while a
        /// Search is running causes one more run afterwards.
        /// </summary>
        public bool AtWait { get; internal set; }

        /// <summary>
        /// Loops with no cancellation and checks AtWait once per second, so a request is served
        /// about a second after it is set. The returned task only ends if Search throws.
        /// </summary>
        public async Task Start()
        {
            while (true)
            {
                if (AtWait)
                {
                    AtWait = false;
                    await Search();
                }
                await Task.Delay(1000);
            }
        }

        public async Task Search()
        {

            // A new reader is opened on each Search and disposed at the end, so the read offset
            // between runs is kept only in Position.
            using (StreamReader sr = new StreamReader("/var/log/syslog"))
            {
                #region FirtsInitialize of lines

                // Seeking the base stream before the first read is enough, because the reader has
                // not buffered anything yet.
                sr.BaseStream.Position = Position;
                #endregion

                while (!sr.EndOfStream)
                {
                    var line = await sr.ReadLineAsync();
                    // whoopsie lines carry online/offline reports. NetworkManager lines may start
                    // a read of several following lines about a connection or disconnection.
                    if (line.Contains("NetworkManager[") || line.Contains("whoopsie"))
                    {
                        var time = ReadTime(line);
                        // Only lines with a parsed timestamp earlier than StartStamp are skipped.
                        // ReadTime turns an unparseable timestamp into DateTime.Now, so such lines
                        // pass.
                        if (time < StartStamp)
                        {
                            continue;
                        }
                        if (line.Contains("NetworkManager["))
                        {
                            // StartRead may consume further lines from sr, so this loop resumes
                            // after the last line it read.
                            await StartRead(sr, line, time);
                        }
                        else
                        {
                            ReadState(line, time);
                        }
                    }
                }
                // The loop ends only at end of stream, so the saved offset is where the file ended
                // during this run.
                Position = sr.BaseStream.Position;
            }


        }

        /// <summary>
        /// Maps a whoopsie line to online (true), offline (false) or neither (null). Checking
        /// "online" first is safe because "offline" does not contain that text.
        /// </summary>
        private void ReadState(string line, DateTime date)
        {
            var state = new LanState
            {
                Time = date,
                ChangedState = line.Contains("online") ? true :
                (line.Contains("offline") ? false : null)
            };

            #region Comparing
            // A new entry is added and announced only when its outcome differs from the last
            // entry. For example, online, online, offline adds two entries and raises NewState
            // twice.
            if (_states.Count > 0)
            {
                var last = _states.LastOrDefault();
                if (last.ChangedState == state.ChangedState)
                    return;
            }
            _states.Add(state);
            NewState?.Invoke(null, state);
            #endregion
        }

        /// <summary>
        /// Only the CONNECTING and DISCONNECTING state lines start a follow-up read; other
        /// NetworkManager lines are ignored.
        /// </summary>
        async Task StartRead(StreamReader sr, string line, DateTime date)
        {

            if (line.Contains("NetworkManager state is now CONNECTING"))
            {
                await ReadConnection(sr, date);
            }
            else if (line.Contains("NetworkManager state is now DISCONNECTING"))
            {
                await ReadDisconnection(sr, date);
            }
        }

        /// <summary>
        /// Reads the lines after a CONNECTING line and fills one LanState: LAN or Wi-Fi, SSID, MAC,
        /// IP and whether the device came online. The loop ends on a recorded failure, after the IP
        /// step, when no new line arrives for 45 seconds, or when cnt reaches 5. Every exit passes
        /// through CompareState.
        /// </summary>
        async Task ReadConnection(StreamReader sr, DateTime date)
        {
            // Counts lines that match no case since the last ssid, association or IP line; five
            // such lines end the read.
            int cnt = 0;
            LanState state = new LanState();

            while (cnt < 5)
            {
                // If no new line arrives within 45 seconds, the read ends with whatever has been
                // gathered so far.
                if (!await Waiting(sr, new TimeSpan(0, 0, 45)))
                    break;

                var data = sr.ReadLine();

                #region Types
                if (data.Contains("Activation"))
                {
                    // Any Activation line without "(wifi)" marks the connection as LAN.
                    state.IsLan = !data.Contains("(wifi)");
                    state.HasSecurity = data.Contains("has security");
                    // Details starts null and += treats null as empty, so the first Activation
                    // line gives, for example, "secrets are required". Later Activation lines
                    // append with no separator.
                    state.Details += data.Contains("secrets are required") ? "secrets are required" : "secrets aren't required";
                }
                else if (data.Contains("'ssid'"))
                {
                    cnt = 0;
                    // The SSID is the last space-separated token with single quotes removed; for
                    // example, a line ending in 'ssid' 'Lab' gives Lab.
                    state.SSID = data.Split(" ").LastOrDefault().Replace("'", ""); continue;
                }
                else if (data.Contains("send auth"))
                {
                    // Only the third attempt (3/3) waits for authentication; earlier attempts are
                    // passed over.
                    if (!data.Contains("3/3"))
                        continue;

                    else if (!await WaitofString(sr, " authenticated"))
                    {
                        // No " authenticated" line turned up in time, so the failure is recorded
                        // as offline with the MAC from the auth line, added to _states, and the
                        // read ends.
                        state.Mac = ReadMac(data);
                        state.Details += "not authentificated ";
                        state.Time = ReadTime(data);
                        state.ChangedState = false;
                        _states.Add(state);
                        break;
                    }
                    continue;
                }
                else if (data.Contains(" associate with"))
                {
                    cnt = 0;
                    if (data.Contains("3/3"))
                    {
                        // On the third association attempt, an " associated" line must follow
                        // before the address step; otherwise the failure is recorded and the read
                        // ends.
                        if (!await WaitofString(sr, " associated"))
                        {
                            state.Mac = ReadMac(data);
                            state.Details += "not associated ";
                            state.Time = ReadTime(data);
                            state.ChangedState = false;
                            _states.Add(state);
                            break;
                        }
                    }
                    // WaitofString consumes every line up to the match, so this loop never
                    // classifies the lines between here and the address record.
                    if (!await WaitofString(sr, "Registering new address record"))
                    {
                        state.Mac = ReadMac(data);
                        state.Details += "not registred ";
                        state.Time = ReadTime(data);
                        state.ChangedState = false;
                        _states.Add(state);
                        break;
                    }
                    else
                    {
                        state.Mac = ReadMac(data);
                        // With no host_name line, the attempt is stored with ChangedState not set
                        // here, and the read ends.
                        if (!await WaitofString(sr, " host_name"))
                        {
                            state.Details += "ip address not getted ";
                            state.Time = ReadTime(data);
                            _states.Add(state);
                            break;
                        }
                        continue;
                    }
                }
                else if (data.Contains("ip_address"))
                {
                    cnt = 0;
                    state.IpAddress = data.Split("'")[1];
                    // Unlike the other failures, this path does not add the state to _states. It
                    // only ends the read and leaves the decision to CompareState.
                    if (!await WaitofString(sr, " Found usable connection"))
                    {
                        state.Details += "not online. connection not found";
                        state.Time = ReadTime(data);
                        break;
                    }
                    // Reads the line that follows the usable connection line.
                    var successData = sr.ReadLine() ?? string.Empty;
                    // Only an "online" line directly after the usable-connection line marks
                    // success, with the time taken from that line. Otherwise the time comes from
                    // the IP line.
                    if (successData.Contains("online"))
                    {
                        state.ChangedState = true;
                        state.Time = ReadTime(successData);
                    }
                    else
                        state.Time = ReadTime(data);

                    // Setting cnt to 5 ends the loop after the IP step, whatever the outcome.
                    cnt = 5;
                    continue;
                }
                else if (data.Contains("offline"))
                {
                    // An offline line is recorded unless the last entry is already offline. The
                    // loop then keeps reading.
                    if (_states.Count != 0)
                    {
                        var state1 = _states[_states.Count - 1];
                        if (state1.ChangedState == false)
                            continue;
                    }
                    state.ChangedState = false;
                    state.Time = ReadTime(data);
                    _states.Add(state);
                }
                else
                    cnt++;
            }
            #endregion
            // Runs even when a failure branch has already added this state to _states.
            CompareState(state);
        }

        /// <summary>
        /// Routes by outcome: true goes to SwitchTrue, false to SwitchFalse and undetermined to
        /// SwitchNull.
        /// </summary>
        private void CompareState(LanState state)
        {
            if (state.ChangedState != null)
            {
                if (state.ChangedState.Value)
                {
                    SwitchTrue(state);
                    return;
                }
                SwitchFalse(state);
                return;
            }
            SwitchNull(state);
        }

        /// <summary>
        /// Handles attempts with no clear outcome and raises no event. Details are merged into the
        /// last entry when that entry is also undetermined, or is an offline entry for the same
        /// non-null SSID. Otherwise the state is added.
        /// </summary>
        private void SwitchNull(LanState state)
        {
            if (_states.Count == 0)
            {
                _states.Add(state);
                return;
            }
            var last = _states[_states.Count - 1];
            if (last.ChangedState == state.ChangedState)
            {
                // Same outcome as the last entry: the attempt's details are appended to the
                // entry instead of adding a new entry.
                last.Details += Environment.NewLine + state.Details;
                return;
            }
            if (last.ChangedState == false)
            {
                if (last.SSID != null && state.SSID == last.SSID)
                {
                    last.Details += Environment.NewLine + state.Details;
                    return;
                }
                else
                {
                    _states.Add(state);
                    return;
                }
            }
            _states.Add(state);
        }

        /// <summary>
        /// Acts only when the last entry's outcome differs from this false one and is undetermined.
        /// NewState is then raised with that last entry rather than with state. The list must not
        /// be empty here.
        /// </summary>
        private void SwitchFalse(LanState state)
        {
            var last = _states[_states.Count - 1];
            if (state.ChangedState != last.ChangedState)
            {
                if (last.ChangedState == null)
                {
                    _states.Remove(state);
                    NewState?.Invoke((null), last);
                    _states.Add(last);
                }
            }
        }

        /// <summary>
        /// Handles a connected outcome. Example: the last entry is true for SSID A with MAC X. A
        /// new true for A with MAC Y raises ErrorChanged then NewState and is added. A new true for
        /// A with MAC X is dropped. One for SSID B is announced and added.
        /// </summary>
        private void SwitchTrue(LanState state)
        {
            if (_states.Count == 0)
            {
                NewState?.Invoke(null, state);
                _states.Add(state);
                return;
            }
            var last = _states[_states.Count - 1];
            if (state.ChangedState != last.ChangedState)
            {
                // The last entry is offline or undetermined. The newest earlier connected entry,
                // skipping all others, decides whether ErrorChanged is raised, and the state is
                // announced and added either way.
                for (int i = _states.Count - 1; i > -1; i--)
                {
                    if (_states[i].ChangedState == null) { continue; }
                    if (_states[i].ChangedState == true)
                    {
                        if (_states[i].SSID == state.SSID && _states[i].Mac != state.Mac)
                        {
                            ErrorChanged?.Invoke(null, state);
                        }
                        NewState?.Invoke(null, state);
                        _states.Add(state);
                        return;
                    }
                }
                // No earlier connected entry exists, so the state is announced and added without a
                // MAC check.
                NewState?.Invoke(null, state);
                _states.Add(state);
                return;
            }
            if (last.SSID == state.SSID && last.Mac != state.Mac) // 2 times true, but not same mac
            {
                ErrorChanged?.Invoke(null, state);
                NewState?.Invoke(null, state);
                _states.Add(state);
            }
            else if (last.SSID != state.SSID)
            {
                NewState?.Invoke(null, state);
                _states.Add(state);
            }
        }

        /// <summary>
        /// Reads the line after a DISCONNECTING line, waiting up to 45 seconds, and stops if its
        /// outcome equals the last entry's. The entry is added only if another line follows within
        /// 30 seconds, and it is marked offline when that line contains "offline". No event is
        /// raised.
        /// </summary>
        async Task ReadDisconnection(StreamReader sr, DateTime date)
        {

            if (await Waiting(sr, new TimeSpan(0, 0, 45)))
            {
                // GetState gives false when the line's result span contains "success"; otherwise
                // the outcome is undetermined.
                var lan = GetState(sr.ReadLine());

                if (_states.Count != 0)
                    if (_states.LastOrDefault().ChangedState == lan.ChangedState)
                        return;

                if (await Waiting(sr, new TimeSpan(0, 0, 30)))
                {
                    var result = sr.ReadLine();
                    if (result.Contains("offline"))
                    {
                        lan.ChangedState = false;
                    }
                    _states.Add(lan);
                }
            }
        }

        private DateTime ReadTime(string data)
        {
            // Matches a syslog timestamp such as "Mar  5 14:02:07" or "Mar  5 14:02:07.123". The
            // \s+ after the month allows the padded space before a single-digit day.
            Regex reg = new Regex("[a-zA-Z]+\\s+(0?[1-9]|[12][0-9]|3[01])\\s[0-9]{2}:[0-9]{2}:[0-9]{2}(\\.[0-9]{1,3})?", RegexOptions.IgnoreCase);
            Match match = reg.Match(data);
            if (match.Success)
            {
                try
                {
                    // The text has no year, so ParseExact uses the current year. AllowInnerWhite
                    // accepts the doubled space.
                    return DateTime.ParseExact(match.Value.Trim(), new[] { "MMM d HH:mm:ss", "MMM d HH:mm:ss.FFF" }, CultureInfo.InvariantCulture, DateTimeStyles.AllowInnerWhite);
                }
                catch
                {
                    // Unparseable or missing timestamps fall back to the current time.
                    return DateTime.Now;
                }
            }
            return DateTime.Now;
        }

        /// <summary>
        /// Returns the first MAC-shaped token, six hex pairs joined by colons or dashes such as
        /// aa:bb:cc:dd:ee:ff, or null when the line has none.
        /// </summary>
        private string ReadMac(string data)
        {
            Regex reg = new Regex("(?:[0-9A-Fa-f]{2}[:-]){5}(?:[0-9A-Fa-f]{2})", RegexOptions.IgnoreCase);
            Match match = reg.Match(data);
            if (match.Success)
            {
                return match.Value.Trim();
            }
            return null;
        }

        /// <summary>
        /// Consumes lines until one contains pattern and then returns true. Returns false when no
        /// new line arrives for a minute, or after three minutes in total. Skipped lines are lost
        /// to callers, and read errors are swallowed.
        /// </summary>
        private async Task<bool> WaitofString(StreamReader sr, string pattern)
        {
            CancellationTokenSource overLayTokenSource = new CancellationTokenSource();
            overLayTokenSource.CancelAfter(new TimeSpan(0, 3, 0));

            while (!overLayTokenSource.IsCancellationRequested)
            {
                if (await Waiting(sr, new TimeSpan(0, 1, 0)))
                {
                    try
                    {
                        string data = sr.ReadLine();
                        if (data.Contains(pattern))
                            return true;
                    }

                    catch
                    { }

                }
                else
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Builds a disconnection state from one line. ChangedState is false only when the result
        /// span contains "success", Time comes from ReadTime, and Details gets the op span followed
        /// by a tab.
        /// </summary>
        private LanState GetState(string data)
        {
            var state = new LanState();

            if (GetResult(data).Contains("success"))
            {
                state.ChangedState = false;
            }

            state.Time = ReadTime(data);
            state.SSID = MatchSSID(data);
            state.Details += MatchOPeration(data) + "\t";

            return state;
        }

        /// <summary>
        /// Returns the whole matched text from the timestamp through op="...", not just the value,
        /// or the empty string. The value must be letters joined by hyphens, such as op="a-b".
        /// </summary>
        private string MatchOPeration(string data)
        {
            Regex reg = new Regex("[a-zA-Z]+\\s(0?[1-9]|[12][0-9]|3[01])\\s[0-9]{2}:[0-9]{2}:[0-9]{2}(\\.[0-9]{1,3})?.*op=\"([a-zA-Z]+(-[a-zA-Z]+)+)\"", RegexOptions.IgnoreCase);
            Match match = reg.Match(data);
            if (match.Success)
            {
                return match.Value;
            }
            return "";
        }

        /// <summary>
        /// Returns the whole matched text from the timestamp through name="...", not just the
        /// value, or null. The value must be letters joined by at least one hyphen.
        /// </summary>
        private string MatchSSID(string data)
        {
            Regex reg = new Regex("[a-zA-Z]+\\s(0?[1-9]|[12][0-9]|3[01])\\s[0-9]{2}:[0-9]{2}:[0-9]{2}(\\.[0-9]{1,3})?.*name=\"([a-zA-Z]+(-[a-zA-Z]+)+)\"", RegexOptions.IgnoreCase);
            Match match = reg.Match(data);
            if (match.Success)
            {
                return match.Value;
            }
            return null;
        }

        /// <summary>
        /// Returns the text from the timestamp through result="word", or the empty string, so
        /// callers' Contains checks come out false.
        /// </summary>
        private string GetResult(string data)
        {
            Regex reg = new Regex("[a-zA-Z]+\\s(0?[1-9]|[12][0-9]|3[01])\\s[0-9]{2}:[0-9]{2}:[0-9]{2}(\\.[0-9]{1,3})?.*result=\"[a-zA-Z]+\"", RegexOptions.IgnoreCase);
            Match match = reg.Match(data);
            if (match.Success)
            {
                return match.Value;
            }
            return "";
        }

        /// <summary>
        /// Polls every 100 ms. Returns true once the reader has more data and false when the time
        /// runs out first. It always waits at least 100 ms.
        /// </summary>
        private async Task<bool> Waiting(StreamReader stream, TimeSpan time)
        {
            CancellationTokenSource cancellation = new CancellationTokenSource();
            cancellation.CancelAfter(time);
            do
                await Task.Delay(100);
            while (stream.EndOfStream && !cancellation.IsCancellationRequested);
            return !cancellation.IsCancellationRequested;
        }

        /// <summary>
        /// Outcome history in the order entries were added. ReadState, the Switch methods and
        /// ReadDisconnection compare against its last entry.
        /// </summary>
        List<LanState> _states = new List<LanState>();

    }
}
