/*
 * Shows a connection-code window whose connect button simply closes it.
 */
using System.Windows;
using System.Windows.Threading;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaction logic for ClassroomConnectionCodeWindow.xaml
    /// </summary>
    public partial class ClassroomConnectionCodeWindow : Window
    {

        public ClassroomConnectionCodeWindow()
        {
            InitializeComponent();
        }

        private void connectButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
