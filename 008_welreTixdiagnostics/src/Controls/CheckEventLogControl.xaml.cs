/*
 * Scans the Application event log on a background thread for recent error entries that name the
 * agent, client, remote or updater components, and reports them through DiagnosticEvents with a
 * colour indicator. DoWork builds one report string. The completion handler shows the positive
 * indicator only when that string holds the no-entries marker, and the error indicator otherwise
 * or when the scan threw. In both cases the text goes to CallFinishedEventlogCheck under the same
 * heading.
 */
using welreTix.diagnostics.Data;
using welreTix.diagnostics.WebAPIs;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace welreTix.diagnostics.Controls
{
    /// <summary>
    /// Interaction logic for CheckEventLogControl.xaml
    /// </summary>
    public partial class CheckEventLogControl : UserControl
    {
        BackgroundWorker checkWorker;
        public CheckEventLogControl()
        {
            InitializeComponent();
        }

        public void StartCheckEventLog()
        {
            checkWorker = new BackgroundWorker();
            checkWorker.DoWork += CheckWorker_DoWork;
            checkWorker.RunWorkerCompleted += CheckWorker_RunWorkerCompleted;
            checkWorker.RunWorkerAsync();
        }

        private void CheckWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Checked before Result because reading Result after a DoWork exception throws. An
            // exception such as denied log access becomes a short report with its message.
            if (e.Error != null)
            {
                SetErrorColor();
                DiagnosticEvents.CallFinishedEventlogCheck($"| Check EventLog Result:\n\n > {e.Error.Message}\n");
            }
            else if (e.Result != null)
            {
                var result = e.Result as string;
                // Success is detected by the marker text that CheckEventLog writes when nothing
                // matched, so the two literals must stay identical.
                if (result.Contains("no EventLogs found."))
                {
                    SetPositivColor();
                }
                else
                {
                    SetErrorColor();
                }
                DiagnosticEvents.CallFinishedEventlogCheck(result);
            }
        }

        private void CheckWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string result = CheckEventLog();
            e.Result = result;
        }

        /// <summary>
        /// Walks every entry of the log and keeps Error entries whose message names one of the four
        /// components and whose TimeGenerated is at most 48 hours before now. Each kept entry is
        /// appended followed by a separator line. Example: a 47.5-hour-old error naming
        /// welreTix.client is kept; a 49-hour-old one is not.
        /// </summary>
        private string CheckEventLog()
        {
            string returnMessage = $"| Check EventLog Result:\n\n";
            string foundEvents = string.Empty;

            EventLog eventLog = new EventLog("Application");
            foreach (EventLogEntry entry in eventLog.Entries)
            {
                if (entry.EntryType == EventLogEntryType.Error)
                {
                    // Both DateTime.Now and TimeGenerated are local times, so the difference is
                    // not shifted by the time zone.
                    var diff = DateTime.Now - entry.TimeGenerated;
                    // Contains is case-sensitive, so "WelreTix.Agent" would not match.
                    if ((entry.Message.Contains("welreTix.agent") ||
                         entry.Message.Contains("welreTix.client") ||
                         entry.Message.Contains("welreTix.remote") ||
                         entry.Message.Contains("welreTix.updater")))
                    {
                        if (diff.TotalHours <= 48)
                        {
                            foundEvents += $" > {entry.Message}\n\n***********************************************\n";
                        }
                    }

                }

            }

            // When nothing matched, the empty text becomes the marker that the completion handler
            // searches for.
            if (foundEvents == string.Empty)
                foundEvents = "no EventLogs found.";

            returnMessage += foundEvents;

            return returnMessage;
        }

        private void SetErrorColor()
        {
            this.neutralColor.Visibility = Visibility.Hidden;
            this.positivColor.Visibility = Visibility.Hidden;
            this.errorColor.Visibility = Visibility.Visible;
        }

        private void SetPositivColor()
        {
            this.neutralColor.Visibility = Visibility.Hidden;
            this.positivColor.Visibility = Visibility.Visible;
            this.errorColor.Visibility = Visibility.Hidden;
        }

        public void SetNeutralColor()
        {
            this.neutralColor.Visibility = Visibility.Visible;
            this.positivColor.Visibility = Visibility.Hidden;
            this.errorColor.Visibility = Visibility.Hidden;
        }
    }
}
