using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace welreTix.diagnostics.Controls
{
    /// <summary>
    /// Interaction logic for CheckLogControl.xaml
    /// </summary>
    public partial class CheckLogControl : UserControl
    {
        BackgroundWorker checkWorker;
        public CheckLogControl()
        {
            InitializeComponent();
        }

        public void StartAppLogCheck()
        {
            checkWorker = new BackgroundWorker();
            checkWorker.DoWork += CheckWorker_DoWork;
            checkWorker.RunWorkerCompleted += CheckWorker_RunWorkerCompleted;
            checkWorker.RunWorkerAsync();
        }

        private void CheckWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
            {
                var result = e.Result as string;
                // Success is detected by the marker text set in CheckAppLog.
                if (result.Contains("no AppLogs found."))
                {
                    SetPositivColor();
                }
                else
                {
                    SetErrorColor();
                }
                DiagnosticEvents.CallFinishedApplogCheck(result);
            }
        }

        private void CheckWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string result = CheckAppLog();
            e.Result = result;
        }

        /// <summary>
        /// Returns a header plus the ERROR lines of the agent and updater logs (the files the report
        /// attaches), a note for each log that is missing, or the marker "no AppLogs found.".
        /// </summary>
        private string CheckAppLog()
        {
            string returnMessage = $"| Check AppLog Result:\n\n";
            string foundLogs = string.Empty;

            string[] logFiles = new string[]
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "WELRETIX", "worker", "agent_log.txt"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "WELRETIX", "updater", "updater_log.txt")
            };
            foreach (string logFile in logFiles)
            {
                if (!File.Exists(logFile))
                {
                    foundLogs += $" > {Path.GetFileName(logFile)} not found\n\n";
                    continue;
                }
                try
                {
                    // FileShare.ReadWrite lets the log be read while the service still writes it.
                    using (FileStream inFile = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (StreamReader reader = new StreamReader(inFile))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                if (line.Contains("ERROR"))
                                {
                                    foundLogs += $" > {Path.GetFileName(logFile)}: {line}\n";
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    foundLogs += $" > {Path.GetFileName(logFile)}: {ex.Message}\n";
                }
            }

            if (foundLogs == string.Empty)
                foundLogs = "no AppLogs found.";

            returnMessage += foundLogs;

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
