/*
 * Watches the wtmp log and, on each write, runs `last -F` and parses the first line it prints.
 * When that line contains "still logged in" or "still running", the parser sends the device id and
 * user name to GlobalData.Connection.SavePowerState, with state 3 or 4. Start must be called
 * before any event arrives. The event handler and the output callback share the firstLineProcessed
 * flag: the handler resets it for each run, and the callback sets it after the first line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;

namespace welreTix.netcore.Controller
{
    public class DeviceSessionControllerLinux
    {
        /// <summary>
        /// Start builds the directory and file name separately and does not read this constant.
        /// </summary>
        private const string wtmpFile = "/var/log/wtmp";
        private FileSystemWatcher watcher;
        private List<UserActivity> activities;
        /// <summary>
        /// Reset for each change event and set by the output callback, so only one output line is
        /// parsed per run.
        /// </summary>
        private bool firstLineProcessed = false;

        public DeviceSessionControllerLinux()
        {
            activities = new List<UserActivity>();
        }

        public void Start()
        {
            // Watches the /var/log directory and reports only the file named wtmp.
            watcher = new FileSystemWatcher("/var/log", "wtmp");
            // Only content writes raise Changed, so reads and attribute changes do not start a
            // run.
            watcher.NotifyFilter = NotifyFilters.LastWrite;
            watcher.Changed += OnFileChanged;
            watcher.EnableRaisingEvents = true;

            GlobalData.logger.Info("Überwachung gestartet...");
        }

        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            // Reset before launching `last`, so the coming run's first output line is accepted.
            firstLineProcessed = false;
            GlobalData.logger.Info("Die Logdatei wurde geändert.");
            CheckUserLogins();
        }

        private void CheckUserLogins()
        {
            // Runs `last -F` directly without a shell and captures its standard output for the
            // callback below.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = "last",
                Arguments = "-F",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            Process process = new Process { StartInfo = startInfo };
            // Called once per output line; a null Data marks the end of the stream and is ignored.
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null)
                {
                    if (firstLineProcessed == false)
                    {
                        firstLineProcessed = true;
                        GlobalData.logger.Info("wtmp data: " + e.Data);
                        ParseLoginInfo(e.Data);
                    }                   
                }
            };
            process.Start();
            process.BeginOutputReadLine();
            // With redirected async output, WaitForExit waits until the stream ends, so the
            // watcher's event thread is held for the whole run.
            process.WaitForExit();
        }

        private void ParseLoginInfo(string data)
        {
            try
            {
                // Runs of spaces collapse, so "alice pts/0 host" becomes three tokens.
                string[] parts = data.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var part in parts)
                {
                    GlobalData.logger.Info("parts " + part);
                }

                if (parts.Length >= 6) // Mindestanzahl an Teilen für eine gültige Anmeldung
                {
                    string user = parts[0];
                    // Joins the tokens at indexes 4 to 7; with six or seven tokens this throws,
                    // and the catch below logs it.
                    string loginTime = string.Join(" ", parts, 4, 4);
                    GlobalData.logger.Info(user + " | " + loginTime);

                    string durationString = string.Empty;

                    GlobalData.logger.Info(parts[parts.Length - 1].ToLower());
                    

                    UserActivity activity = new UserActivity(user, durationString);

                    //user soft shutdown, still logged in
                    if (data.Contains("still logged in"))
                    {
                        GlobalData.Connection.SavePowerState(new Data.DeviceDtoWithPowerState()
                        {
                             DeviceDto = GlobalData.DeviceId,
                             State = 3,
                             CurrentUser = user != null ? user : "",
                        }, false);
                    }

                    //user hardware shutdown, still running
                    if (data.Contains("still running"))
                    {
                        GlobalData.Connection.SavePowerState(new Data.DeviceDtoWithPowerState()
                        {

                            DeviceDto = GlobalData.DeviceId,
                            State = 4,
                            CurrentUser = user != null ? user : "",
                        }, false);
                    }

                    GlobalData.logger.Info(activity.ToString());
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a bad line or a failed send does not stop later
                // change events.
                GlobalData.logger.Error("ParseLoginInfo "+ex);
            }
        }

        /// <summary>
        /// Returns the field's own list, not a copy.
        /// </summary>
        public List<UserActivity> GetActivities()
        {
            return activities;
        }
    }

    public class UserActivity
    {
        public string Username { get; set; }
        public DateTime Time { get; set; }
        public string Action { get; set; }

        /// <summary>
        /// Time is not set here and keeps default(DateTime) until assigned.
        /// </summary>
        public UserActivity(string username, string action)
        {
            Username = username;
            Action = action;
        }

        public override string ToString()
        {
            return $"{Username} - {Time} - {Action}";
        }
    }
}
