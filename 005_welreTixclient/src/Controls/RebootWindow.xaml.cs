/*
 * Counts down to a reboot once a second. When the time is up, it sends a REBOOTNOW event through
 * TcpMethods and closes. InitRebootWindow must be called to set the options and start the timer.
 * The delay button stretches the countdown, and the closing handler decides whether the user may
 * dismiss the window.
 */
using System;
using System.ComponentModel;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using welreTix.client.Helper;
using welreTix.client.Models.RemoteModel;

namespace welreTix.client.Controls
{
    public partial class RebootWindow : Window
    {
        public TimeSpan _startDelayTime { get; set; }
        public TimeSpan _delayTime { get; set; }
        public bool _canCancel { get; set; }
        public bool _canDelay { get; set; }
        public int _delayCount { get; set; }
        private DispatcherTimer _rebootTimer { get; set; }
        public double _secondsCounter { get; set; }

        public RebootWindow()
        {
            InitializeComponent();
        }

        public void InitRebootWindow(TimeSpan delayTime, bool canCancel, bool canDelay, int delayCount)
        {
            _delayCount = delayCount;
            _canCancel = canCancel;
            _canDelay = canDelay;
            _delayCount = delayCount;

            _delayTime = delayTime;
            _startDelayTime = delayTime;

            // Each one-second tick adds a second to _secondsCounter, which drives both the
            // displayed remaining time and the deadline.
            _rebootTimer = new DispatcherTimer();
            _rebootTimer.Interval = TimeSpan.FromSeconds(1);
            _rebootTimer.Tick += _rebootTimer_Tick;
            _rebootTimer.Start();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Any close, from the cancel button or from anywhere else, is refused while _canCancel
            // is false.
            if (!_canCancel) { e.Cancel = true; }
        }

        private void _rebootTimer_Tick(object sender, EventArgs e)
        {
            _secondsCounter++;
            // Shows the remaining time, so a delay of 00:05:00 reads 00:04:57 after three ticks.
            rebootTimer.Text = _delayTime.Add(TimeSpan.FromSeconds(-_secondsCounter)).ToString();
            if (_secondsCounter >= _delayTime.TotalSeconds)
            {
                _rebootTimer.Stop();
                TcpMethods.SendMessageTcp(10001, TcpMethods.ConvertToJson(new TcpEventClass { TcpEnum = TcpEventEnum.RebootWindow, Data = "REBOOTNOW" }));
                this.Close();
            }
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void DelayButton_Click(object sender, RoutedEventArgs e)
        {
            // Adds one more initial delay and restarts the count. With a 5 minute start, the next
            // countdown runs from 10 minutes, and the display shows the full new total rather than
            // what was left.
            _delayTime = _delayTime + _startDelayTime;

            _secondsCounter = 0;
            _delayCount++;
        }

        private void RestartButton_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
