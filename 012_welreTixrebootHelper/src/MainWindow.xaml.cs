using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;


namespace welreTix.rebootHelper
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // Setup waits for Loaded so the named XAML controls exist before InitRebootWindow
            // changes their text and visibility.
            this.Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InitRebootWindow();
        }

        /// <summary>
        /// Total countdown length. It stays TimeSpan.Zero when the first argument is missing or not
        /// a number.
        /// </summary>
        public TimeSpan _reactionTime { get; set; }
        public TimeSpan _delayTime { get; set; }
        public bool _canCancel { get; set; }
        public bool _canDelay { get; set; }
        /// <summary>
        /// Appears only in the notice text and is never decremented here.
        /// </summary>
        public int _delayCount { get; set; } = 0;
        
        private DispatcherTimer _rebootTimer { get; set; }
        /// <summary>
        /// Seconds elapsed since the timer started, compared against _reactionTime.TotalSeconds on
        /// each tick.
        /// </summary>
        public double _secondsCounter { get; set; }
        public void InitRebootWindow()
        {
            // Appending five nulls guarantees that indexes 0 to 4 exist even with fewer arguments.
            // A missing argument becomes null, TryParse fails on it, and the property keeps its
            // default.
            var arguments = Environment.GetCommandLineArgs().Skip(1).Concat(new string[5]).ToArray();
            if (arguments != null)
            {
                double reactionMinutes;
                if (Double.TryParse(arguments[0], out reactionMinutes))
                {
                    // The number is read as seconds, so an argument of 90 gives a countdown of
                    // 00:01:30.
                    _reactionTime = TimeSpan.FromSeconds(reactionMinutes);
                }

                double delayMinutes;
                if (Double.TryParse(arguments[1], out delayMinutes))
                {
                    _delayTime = TimeSpan.FromSeconds(delayMinutes);
                }

                bool canCancel;
                if (Boolean.TryParse(arguments[2], out canCancel))
                {
                    _canCancel = canCancel;
                }

                bool canDelay;
                if(Boolean.TryParse(arguments[3], out canDelay))
                {
                    _canDelay = canDelay;
                }

                int delayCount;
                if(Int32.TryParse(arguments[4], out delayCount))
                {
                    _delayCount = delayCount;
                }

                if(!_canCancel)
                {
                    CancelButton.Visibility = Visibility.Collapsed;
                }

                if(!_canDelay)
                {
                    DelayButton.Visibility = Visibility.Collapsed;
                    rebootDelayText.Visibility = Visibility.Hidden;
                }
                else
                {
                    // The delay uses TimeSpan formatting, so a second argument of 300 appears as
                    // 00:05:00.
                    rebootDelayText.Text = String.Format("Sie können den Neustart {0} mal um {1} verschieben!", _delayCount, _delayTime.ToString());
                    rebootDelayText.Visibility = Visibility.Visible;
                }
            }
            
            _rebootTimer = new DispatcherTimer();
            _rebootTimer.Interval = TimeSpan.FromSeconds(1);
            _rebootTimer.Tick += _rebootTimer_Tick;
            _rebootTimer.Start();
        }

        private void _rebootTimer_Tick(object sender, EventArgs e)
        {
            _secondsCounter++;
            // Shows the reaction time minus the elapsed seconds. With 60 seconds, the first tick
            // displays 00:00:59.
            rebootTimer.Text = (_reactionTime.Add(TimeSpan.FromSeconds(-_secondsCounter))).ToString();
            // If no reaction time was parsed, it is zero, so the first tick already passes this
            // check and the reboot message is sent after about one second.
            if(_secondsCounter >= _reactionTime.TotalSeconds)
            {
                // Stopping first prevents later ticks from sending the message again.
                _rebootTimer.Stop();

                // Sends the same REBOOTNOW payload as the restart button, so the listener cannot
                // tell a timeout from a click.
                SendMessageTcp(10001, ConvertToJson(new TcpEventClass
                {
                    TcpEnum = TcpEventEnum.RebootWindow,
                    Data = "REBOOTNOW"
                }));
                this.Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            SendMessageTcp(10001, ConvertToJson(new TcpEventClass
            {
                TcpEnum = TcpEventEnum.RebootWindow,
                Data = "REBOOTCANCELED"
            }));
            // The window closes whether or not the send succeeded, because the bool result is
            // ignored.
            this.Close();
        }

        private void DelayButton_Click(object sender, RoutedEventArgs e)
        {
            SendMessageTcp(10001, ConvertToJson(new TcpEventClass
            {
                TcpEnum = TcpEventEnum.RebootWindow,
                Data = "REBOOTDELAYED"
            }));
            this.Close();
        }

        private void RestartButton_Click(object sender, RoutedEventArgs e)
        {
            SendMessageTcp(10001, ConvertToJson(new TcpEventClass
            {
                TcpEnum = TcpEventEnum.RebootWindow,
                Data = "REBOOTNOW"
            }));
            this.Close();
        }

        public string ConvertToJson(TcpEventClass eventClass)
        {
            return JsonConvert.SerializeObject(eventClass);
        }

        /// <summary>
        /// Opens a new connection for each message, writes the text as ASCII with no length prefix
        /// or terminator, and closes, so the receiver sees the end of the connection as the end of
        /// the message. Any failure, such as nothing listening on the port, is shown in a message
        /// box and returns false.
        /// </summary>
        public static bool SendMessageTcp(int port, string message)
        {
            // Create a TcpClient.
            // Note, for this client to work you need to have a TcpServer
            // connected to the same address as specified by the server, port
            // combination.   
            try
            {
                Console.WriteLine(message);
                
                TcpClient client = new TcpClient("127.0.0.1", port);
                // Translate the passed message into ASCII and store it as a Byte array.
                Byte[] data = System.Text.Encoding.ASCII.GetBytes(message);

                // Get a client stream for reading and writing.
                NetworkStream stream = client.GetStream();

                stream.Write(data, 0, data.Length);

                stream.Close();
                client.Close();
                return true;
            }
            catch (ArgumentNullException e)
            {
                MessageBox.Show(e.Message);
                return false;
            }
            catch (SocketException e)
            {
                MessageBox.Show(e.Message);
                return false;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return false;
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user move the window by dragging the grid. DragMove needs the left button
            // held down, which this handler ensures.
            this.DragMove();
        }
    }
}
