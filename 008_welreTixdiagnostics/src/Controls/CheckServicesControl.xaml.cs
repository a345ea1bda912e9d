using welreTix.diagnostics.Data;
using welreTix.diagnostics.WebAPIs;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace welreTix.diagnostics.Controls
{
    /// <summary>
    /// Interaction logic for CheckServicesControl.xaml
    /// </summary>
    public partial class CheckServicesControl : UserControl
    {
        BackgroundWorker checkWorker;
        public CheckServicesControl()
        {
            InitializeComponent();
        }

        public void StartServiceCheck()
        {
            checkWorker = new BackgroundWorker();
            checkWorker.DoWork += CheckWorker_DoWork;
            checkWorker.RunWorkerCompleted += CheckWorker_RunWorkerCompleted;
            checkWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Both services answered with a token when both error texts are empty. The errors stay as
        /// they are, because the report route is chosen by HardwareTokenErrors.
        /// </summary>
        private void CheckWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result != null)
            {
                var result = e.Result as CheckTokenResult;
                if (result.HardwareTokenErrors == string.Empty && result.welreTixTokenErrors == string.Empty)
                {
                    SetPositivColor();
                }
                else
                {
                    SetErrorColor();
                }
                DiagnosticEvents.CallFinishedServicesCheck(result);
            }
        }

        /// <summary>
        /// Asks the agent service and the welreTix service for a token with the device id the
        /// assignment check found.
        /// </summary>
        private void CheckWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            CheckTokenResult result = HardwareRestClient.Instance.GetAuthToken(DiagnosticEvents.DeviceId);
            CheckTokenResult welreTixResult = welretixRestClient.Instance.GetAuthToken(DiagnosticEvents.DeviceId);
            result.welreTixTokenResponse = welreTixResult.welreTixTokenResponse;
            result.welreTixTokenErrors = welreTixResult.welreTixTokenErrors;
            e.Result = result;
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
