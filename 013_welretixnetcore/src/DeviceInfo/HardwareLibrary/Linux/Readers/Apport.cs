/*
 * Polls /var/log/apport.log for crash entries newer than a cutoff time and turns each finished
 * crash into a CrashReport. Search splits the log into lines, resumes at a stored line index,
 * groups every line sharing the key found in parentheses on a recent ERROR line, and hands
 * complete groups to CompareList, which reads the report file named on the 'wrote report' line.
 * AtWait is both the trigger and the pending flag: Search does nothing unless it is true, clears
 * it, and sets it again only when a crash has no report yet, so the next pass of Start's
 * one-second loop retries that crash. Reports found in a pass are raised together through Getted.
 */
using welreTix.netcore.Controller.NFC;
using welreTix.netcore.Data;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers
{
    public class Apport
    {
        public bool AtWait { get; set; }= false;

        public DateTime StartStamp { get; set; }

        /// <summary>
        /// Key of the crash being grouped, taken from inside the first parentheses of its ERROR
        /// line.
        /// </summary>
        private string _currnumber = "";

        /// <summary>
        /// After a finished block this becomes the line count, because the inner scan always runs
        /// to the end; a pending crash sets it to that crash's line instead.
        /// </summary>
        private long _Position = 0;

        private List<CrashReport> _reports = new List<CrashReport>();

        /// <summary>
        /// Raised at most once per Search, with every report built in that pass; the sender is
        /// null.
        /// </summary>
        public event EventHandler<List<CrashReport>> Getted;

        public async Task Search() {
            if (AtWait) {
                AtWait = false;
                var data = LinuxUtils.GetFile("/var/log/apport.log");
                if (data != null) {
                    var texts = data.Split('\n');
                    long i = 0;
                    List<CrashReport> results = new List<CrashReport>();
                    var stamp = StartStamp;
                    HashSet<string> done = new HashSet<string>();
                    // Resumes at the stored line index, not a byte offset; when a rotated or
                    // truncated apport.log leaves _Position past the end, it starts again at 0.
                    // Stops at the first crash whose report is still pending.
                    for (i = _Position > texts.Length ? 0 : _Position; i < texts.Length && !AtWait; i++) {
                        if (texts[i].StartsWith("ERROR") && IsFrom(texts[i])) {
                            List<string> block = new List<string>();
                            // For an ERROR line holding '(pid 1234) ' the key is 'pid 1234'; the
                            // line must have a '(' before its first ')', or the index throws.
                            _currnumber = texts[i].Split(")")[0].Split("(")[1];
                            if (done.Contains(_currnumber)) continue;
                            long j = i;
                            // Collects every line from here to the end that contains the key, so
                            // lines of other crashes in between are left out.
                            for (j = i; j < texts.Length; j++) {
                                if (texts[j].Contains(_currnumber)) {
                                    block.Add(texts[j]);
                                }
                            }
                            // With no 'wrote report' line the crash is pending; setting AtWait
                            // stops the outer loop, and the next pass rescans from this line.
                            if (!block.Any(y => y.Contains("wrote report"))) {
                                StartStamp = DateTime.Now.AddSeconds(-1);
                                _Position = i;
                                AtWait = true;
                            } else {
                                _Position = j;
                                // After a complete block the outer loop goes on, skipping later
                                // lines of the same crash, so every finished crash is reported.
                                done.Add(_currnumber);
                                results.Add(CompareList(block));
                            }
                        }
                    }
                    // Unless a report is pending, moves the cutoff to one second before now, so
                    // IsFrom on later passes drops lines stamped earlier than that.
                    StartStamp = AtWait ? stamp : DateTime.Now.AddSeconds(-1);
                    if (results.Count > 0)
                        Getted?.Invoke(null, results);
                }
            }

        }

        /// <summary>
        /// Runs forever, calling Search once a second; Search does work only on passes where AtWait
        /// is true.
        /// </summary>
        public async Task Start() {
            while (true) {
                await Search();
                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// Finds the first run of words followed by a day number, a time and later digits, takes
        /// the part before the first ': ', removes its first word and every repeat of it, and
        /// parses the rest as month, day, time and year. Returns true only when that parses and is
        /// not before StartStamp.
        /// </summary>
        private bool IsFrom(string line) {
            string pattern = @"(\s+([a-zA-Z]+\s+)+)(0?[1-9]|[12][0-9]|3[01]).*[0-9]{2}:[0-9]{2}:[0-9]{2}(\.[0-9]{1,3})?.*[0-9]+";
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
            Match match = regex.Match(line);
            if (match.Success) {
                var testStr = match.Value.Split(": ")[0].Trim().Split(" ")[0].Trim();
                var testSt2 = match.Value.Split(": ")[0].Trim().Replace(testStr, "").Trim();
                if (testSt2.Length > 0) {
                    DateTime dt;
                    try {
                        // The formats accept a short or full month name, any spacing before the
                        // day and a four-digit year; lines in any other shape fail to parse and
                        // are treated as not recent.
                        dt = DateTime.ParseExact($"{testSt2}", new[] { "MMMM  d HH:mm:ss yyyy", "MMMM d HH:mm:ss yyyy", "MMM d HH:mm:ss yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
                    } catch {
                        return false;
                    }
                    return dt >= StartStamp;
                } else return false;
            }
            return false;
        }

        /// <summary>
        /// Advances the reader past the next empty line, or to the end of the stream when there is
        /// none.
        /// </summary>
        private void SkipLines(StreamReader stream) {
            while (!stream.EndOfStream) {
                if (string.IsNullOrEmpty(stream.ReadLine()))
                    break;
            }
        }

        /// <summary>
        /// Builds one report from a crash's lines. The pid is the text between '(pid ' and ') ' on
        /// the first line. The last space-separated word of the 'wrote report' line is used as the
        /// report path, and the file's text goes to Transform. Every other line adds the text after
        /// its last ':' when that text starts with a space, trimmed, so a line ending ': core
        /// dumped' adds 'core dumped'. Pieces are joined with no separator.
        /// </summary>
        private CrashReport CompareList(List<string> block) {
            CrashReport report = new CrashReport();
            List<string> texts =new List<string>();
            var idperform = block[0].Split("(pid ")[1].Split(") ")[0];
            report.SetPid(idperform);
            texts.AddRange(block);
            foreach (var message in texts.Where(y => !string.IsNullOrEmpty(y))) {
                if (message.Contains("wrote report")) {
                    var path = message.Split(" ").LastOrDefault();
                    var txt = GetFromFile(path);
                    if (!string.IsNullOrEmpty(txt)) {
                        try {
                            report.Transform(txt);
                        } catch (Exception) {
                            GlobalData.logger.Error("");
                            // A report that fails to transform is logged and kept out of _reports,
                            // but it is still returned.
                            continue;
                        }
                        _reports.Add(report);
                    }
                } else {
                    var result = message.Split(":").LastOrDefault();
                    if (!string.IsNullOrEmpty(result) && !string.IsNullOrWhiteSpace(result) && result[0] == ' ') {
                        report.Details += result.Trim();
                    }
                }

            }
            return report;
        }

        /// <summary>
        /// Moves the cutoff to now, so IsFrom ignores entries already in the log.
        /// </summary>
        public void Refresh() {
            StartStamp = DateTime.Now;
        }

        /// <summary>
        /// Returns the whole file, or null after logging when it cannot be opened or read.
        /// </summary>
        private string GetFromFile(string name) {
            try {
                using (StreamReader sr = new StreamReader(name))
                    return sr.ReadToEnd();
            } catch (Exception ex) {
                GlobalData.logger.Error("Apport GetFromFile " + name + " ex: " + ex.Message);
                return null;
            }
        }
    }
}
