/*
 * Drives a three-step display and moves the maximized window between monitors. Clicking the local
 * button shows step two and starts a 10-second timer. The first tick stops the timer, shows step
 * three, waits one second and raises StartClassroomEvent with a null sender. The switch-screen
 * button cycles CurrentScreen through the connected screens, places the window on that screen's
 * working area and shows the zero-based index.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using welreTix.client.ViewModel;
using welreTix.client.ServiceModels;
using ZXing.Rendering;
using ZXing;
using Button = System.Windows.Controls.Button;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaction logic for ClassroomCodesWindow.xaml
    /// </summary>
    public partial class ClassroomCodesWindow : Window
    {
        public int CurrentScreen { get; set; } = 0;
        public event EventHandler StartClassroomEvent;
        public void CallStartClassroomEvent()
        {
            // The event is raised with a null sender, so handlers cannot use sender to find this
            // window.
            StartClassroomEvent?.Invoke(null, new EventArgs());
        }
        public DispatcherTimer timer;
        public ClassroomCodesWindow()
        {
            InitializeComponent();
            timer = new DispatcherTimer();
        }

        private void Button_Click_local(object sender, RoutedEventArgs e)
        {
            stepOne.Visibility = Visibility.Hidden;
            stepTwo.Visibility = Visibility.Visible;
            stepThree.Visibility = Visibility.Hidden;

            timer.Interval = TimeSpan.FromSeconds(10);
            timer.Tick += timer_Tick;
            timer.Start(); 
        }
        private async void timer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire once per start.
            timer.Stop();          
            stepOne.Visibility = Visibility.Hidden;
            stepTwo.Visibility = Visibility.Hidden;
            stepThree.Visibility = Visibility.Visible;
            // Step three stays visible for a second before subscribers start the classroom.
            await Task.Delay(1000);
                 
            CallStartClassroomEvent();
        }
        private void Button_Click_SwitchScreen(object sender, RoutedEventArgs e)
        {
            // The window is minimized while Top and Left change and maximized afterwards, so it
            // ends up maximized on the target screen.
            WindowState = WindowState.Minimized;
            // Wraps around: with two screens, index 1 goes back to 0.
            if (CurrentScreen == Screen.AllScreens.Length - 1) 
            { 
                CurrentScreen = 0; 
            }
            else 
            { 
                CurrentScreen++; 
            }
            var targetScreen = Screen.AllScreens[CurrentScreen].WorkingArea;
            Top = targetScreen.Top;
            Left = targetScreen.Left;           
            
            WindowState = WindowState.Maximized;

            screenNumber.Text = CurrentScreen.ToString();         
        }
    }
}
