using System.Windows;

namespace welreTix.client.Controls
{
    public enum MessageWindowImage
    {
        None
    }

    /// <summary>
    /// The client's message box for messages sent to the device. Show may be called from any
    /// thread; the window opens on the UI thread.
    /// </summary>
    public partial class MessageWindow : Window
    {
        private MessageBoxResult _result = MessageBoxResult.None;

        public MessageWindow()
        {
            InitializeComponent();
        }

        public static MessageBoxResult Show(string caption, string text, MessageBoxButton button, MessageWindowImage image)
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                var window = new MessageWindow();
                window.Title = caption;
                window.MessageText.Text = text;
                window.OkButton.Visibility = button == MessageBoxButton.OK || button == MessageBoxButton.OKCancel ? Visibility.Visible : Visibility.Collapsed;
                window.YesButton.Visibility = button == MessageBoxButton.YesNo || button == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
                window.NoButton.Visibility = window.YesButton.Visibility;
                window.CancelButton.Visibility = button == MessageBoxButton.OKCancel || button == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
                window.ShowDialog();
                return window._result;
            });
        }

        private void Result_Click(object sender, RoutedEventArgs e)
        {
            _result = (MessageBoxResult)((FrameworkElement)sender).Tag;
            this.Close();
        }
    }
}
