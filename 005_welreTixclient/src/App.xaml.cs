using NLog;
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using welreTix.client.Helper;
using welreTix.client.ViewModel;

namespace welreTix.client
{
    /// <summary>
    /// Start of the tray client: global data and device ids, the listener for the agent's events
    /// (127.0.0.1:10003), and the hidden side panel with its tray icon.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            GlobalData.logger = LogManager.GetCurrentClassLogger();
            // An environment name as the first argument (Local, Preview, Productiv, Test) picks the
            // backend; without one the client talks to Preview.
            if (e.Args.Length > 0 && Enum.TryParse(e.Args[0], true, out ServiceModels.EnviromentSate enviroment))
            {
                GlobalData.CurrentEnviroment = enviroment;
            }
            GlobalData.InitGlobalData();
            RegistryHelper.GetIdsForDevice();

            TcpMethods.TcpListener(10003);

            var mainWindow = new MainWindow() { DataContext = ViewModelLocator.Current.Main };
            mainWindow.taskbaricon.IconSource = new BitmapImage(new Uri("pack://application:,,,/galriNor_client.png"));
            MainWindow = mainWindow;
            mainWindow.Show();
        }
    }
}
