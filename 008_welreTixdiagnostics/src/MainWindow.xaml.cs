/*
 * Code-behind for the diagnostics window that chains the checks: on load it subscribes to the
 * DiagnosticEvents hub, loads the device IDs and starts the registry check, and each
 * finished-check handler logs its text and starts the next control (assignment, services, event
 * log, app log). Every log entry is appended on the UI dispatcher and the whole text is mirrored
 * into DiagnosticEvents.CurrentReport. After the app-log check the send button is enabled, and in
 * silent mode the report is sent and the app shuts down.
 */
using System;
using System.Windows;

namespace welreTix.diagnostics
{
    public partial class MainWindow : Window
    {
        public bool SilentDiagnostic { get; set; }

        #region Construct
        public MainWindow()
        {
            InitializeComponent();
            this.Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed here, after load, so the static events have handlers before the first
            // check is started two lines below.
            DiagnosticEvents.WriteLogText += DiagnosticEvents_WriteLogText;
            DiagnosticEvents.FinishedAssignmentCheck += DiagnosticEvents_FinishedAssignmentCheck;
            DiagnosticEvents.FinishedEventlogCheck += DiagnosticEvents_FinishedEventlogCheck;
            DiagnosticEvents.FinishedApplogCheck += DiagnosticEvents_FinishedApplogCheck;
            DiagnosticEvents.FinishedServicesCheck += DiagnosticEvents_FinishedServicesCheck;
            DiagnosticEvents.ResetReport += DiagnosticEvents_ResetReport;

            GlobalData.GetIdsForDevice();
            checkAssignmentCtrl.StartRegistryCheck();
        }
        #endregion

        #region DiagnosticEvents
        private void DiagnosticEvents_ResetReport(object sender, EventArgs e)
        {
            ResetReport();
        }

        private void ResetReport()
        {
            // Queued on the dispatcher so it can be raised from any thread; it clears the text box
            // and all four check indicators.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                infoText.Text = string.Empty;
                checkAssignmentCtrl.SetNeutralColor();
                checkServicesCtrl.SetNeutralColor();
                checkEventLogCtrl.SetNeutralColor();
                checkAppLogCtrl.SetNeutralColor();
            }));
        }

        private void CloseMail_Click(object sender, RoutedEventArgs e)
        {
        }

        private void DiagnosticEvents_FinishedServicesCheck(object sender, EventArgs e)
        {
            Data.CheckTokenResult checkTokenResult = sender as Data.CheckTokenResult;
            if (checkTokenResult != null)
            {
                // Stored so the later send can choose the authenticated upload route; a sender of
                // another type stops the chain here.
                DiagnosticEvents.CurrentCheckTokenResult = checkTokenResult;
                WriteLogText(checkTokenResult.ToString());
                checkEventLogCtrl.StartCheckEventLog();
            }
        }

        private void DiagnosticEvents_FinishedApplogCheck(object sender, EventArgs e)
        {
            WriteLogText(sender);
            sendReport.IsEnabled = true;
            if (SilentDiagnostic)
            {
                // Queued after the BeginInvoke in WriteLogText at the same priority, so the
                // app-log text is already in CurrentReport when the report is sent.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DiagnosticEvents.SendReportMail("SilentDiagnostic", "", DiagnosticEvents.CurrentReport, DiagnosticEvents.CurrentCheckTokenResult, SilentDiagnostic);
                    Application.Current.Shutdown();
                }));
            }
        }

        private void DiagnosticEvents_FinishedEventlogCheck(object sender, EventArgs e)
        {
            WriteLogText(sender);
            checkAppLogCtrl.StartAppLogCheck();
        }

        private void DiagnosticEvents_FinishedAssignmentCheck(object sender, EventArgs e)
        {
            WriteLogText(sender);
            checkServicesCtrl.StartServiceCheck();
        }

        private void DiagnosticEvents_WriteLogText(object sender, EventArgs e)
        {
            WriteLogText(sender);
        }
        #endregion

        #region Helper
        private void WriteLogText(object logText)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Each entry is followed by a blank line, e.g. "Registry OK" becomes "Registry
                // OK\n\n".
                infoText.Text += string.Format("{0}\n\n", logText);
                DiagnosticEvents.CurrentReport = infoText.Text;
            }));
        }
        #endregion

        #region Events UI
        private void startCheck_Click(object sender, RoutedEventArgs e)
        {
            ResetReport();
            checkAssignmentCtrl.StartRegistryCheck();
        }

        private void sendReport_Click(object sender, RoutedEventArgs e)
        {
            // Passes silent false, so the HTTP status is shown in a message box before the app
            // shuts down.
            DiagnosticEvents.SendReportMail("SilentDiagnostic", "", DiagnosticEvents.CurrentReport, DiagnosticEvents.CurrentCheckTokenResult, false);
            Application.Current.Shutdown();
        }
        #endregion
    }
}
