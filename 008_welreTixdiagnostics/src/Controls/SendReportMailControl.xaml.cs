/*
 * Sends the current diagnostic report by mail. sendMail_Click passes the entered reply address,
 * the info text, and the report and token result held in DiagnosticEvents to SendReportMail. It
 * then hides the control on success and shows a message box otherwise.
 */
using System.Windows;
using System.Windows.Controls;

namespace welreTix.diagnostics.Controls
{
    /// <summary>
    /// Interaction logic for SendReportMailControl.xaml
    /// </summary>
    public partial class SendReportMailControl : UserControl
    {
        public SendReportMailControl()
        {
            InitializeComponent();
        }

        private void closeMail_Click(object sender, RoutedEventArgs e)
        {
        }

        private void sendMail_Click(object sender, RoutedEventArgs e)
        {
            if (DiagnosticEvents.SendReportMail(responseMail.Text, mailInfo.Text, DiagnosticEvents.CurrentReport, DiagnosticEvents.CurrentCheckTokenResult, false))
            {
                this.Visibility = Visibility.Hidden;
            }
            else
            {
                MessageBox.Show("Mail konnte nicht versendet werden!");
            }
        }
    }
}
