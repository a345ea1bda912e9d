/*
 * Runs a two-step progress display driven by a one-second timer that starts when the window is
 * created. After 20 ticks it swaps step one for step two and sends an intelTDT event through
 * TcpMethods once. It then fades step two in with the GridOpacityAnimation storyboard. From then
 * on the progress bar mirrors the tick count until the timer stops at 100.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaktionslogik für SelfProtectingDeviceWindow.xaml
    /// </summary>
    public partial class SelfProtectingDeviceWindow : Window
    {
        private DispatcherTimer timer;
        private int progressValue = 0;
        /// <summary>
        /// Guards the event and the storyboard so they run on the 20th tick only, not on every
        /// later one.
        /// </summary>
        private bool animationStarted = false;

        public SelfProtectingDeviceWindow()
        {
            InitializeComponent();
            this.StartProgressBar();
        }

        private void StartProgressBar()
        {
            stepOne.Visibility = Visibility.Visible;
            stepTwo.Visibility = Visibility.Hidden;

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            progressValue++;
            if (progressValue >= 20)
            {
                stepOne.Visibility = Visibility.Hidden;
                stepTwo.Visibility = Visibility.Visible;

                if (!animationStarted)
                {
                    Helper.TcpMethods.SendMessageTcp(10001, Helper.TcpMethods.ConvertToJson(new Models.RemoteModel.TcpEventClass()
                    {
                        TcpEnum = Models.RemoteModel.TcpEventEnum.intelTDT,
                        Data = ""
                    }));

                    animationStarted = true;
                    Storyboard storyboard = (Storyboard)FindResource("GridOpacityAnimation");
                    storyboard.Begin(stepTwo);
                }
                isolatereboot_progress.Value = progressValue;
            }
            // Stops after about 100 seconds, with the bar reading 20 at tick 20 and 100 at the
            // last tick.
            if (progressValue == 100)
            {
                timer.Stop();
            }
        }
    }
}
