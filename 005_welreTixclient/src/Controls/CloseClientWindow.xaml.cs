using System.Windows;
using System.Windows.Input;

namespace welreTix.client.Controls
{
    /// <summary>
    /// The see-through overlay beside the open side panel: a click on it hides the panel.
    /// </summary>
    public partial class CloseClientWindow : Window
    {
        public CloseClientWindow()
        {
            InitializeComponent();
        }

        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            GlobalData.CallCloseClientEvent();
            this.Close();
        }
    }
}
