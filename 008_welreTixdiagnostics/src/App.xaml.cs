/*
 * Creates and shows the main window, hidden and unattended when exactly one command-line argument
 * of any value is given.
 */
using System.Windows;
using System.Windows.Media;

namespace welreTix.diagnostics
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            MainWindow mainWindow = new MainWindow();
            if (e.Args.Length == 1)
            {
                mainWindow.WindowStyle = WindowStyle.None;
                mainWindow.AllowsTransparency = true;
                mainWindow.Background = Brushes.Transparent;
                // Zero opacity plus transparency keeps the window invisible while its checks run.
                mainWindow.Opacity = 0;
                mainWindow.SilentDiagnostic = true;
            }
            mainWindow.Show();
        }
    }
}
