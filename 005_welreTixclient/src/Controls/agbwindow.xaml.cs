/*
 * Shows the current terms text in a dialog and reports the user's choice through DialogResult. The
 * text is filled in once the window has loaded. Accepting stores the acceptance through
 * RegistryHelper and uses that call's return value as the dialog result, while declining sets
 * false.
 */
using welreTix.client.Helper;
using System.Windows;
using System.Windows.Controls;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaction logic for AGBWindow.xaml
    /// </summary>
    public partial class AGBWindow : Window
    {
        public AGBWindow()
        {
            InitializeComponent();
            this.Loaded += AcceptConditionsWindow_Loaded;
        }

        private void AcceptConditionsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Reads the terms from GlobalData.CurrentAGB, which must already be set before the
            // window loads.
            AGBTB.Text = GlobalData.CurrentAGB.AgbText;
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = RegistryHelper.SetAGBsAccepted();
            this.Close();
        }

        private void DeclineButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        private void ScrollViewer_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            // Any scroll change makes both buttons usable, and nothing here disables them again.
            AcceptButton.IsEnabled = true;
            DeclineButton.IsEnabled = true;
        }
    }
}
