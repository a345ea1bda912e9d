/*
 * Shows the time the window was opened and, on each mouse press, toggles a panel's width between
 * 50 and 250 with a half-second animation.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace welreTix.client.Controls
{
    public partial class RemoteUserWindow : Window
    {
        /// <summary>
        /// True while the panel is expanded to 250, and flipped on every mouse press.
        /// </summary>
        private bool open;

        public RemoteUserWindow()
        {
            InitializeComponent();
            RemoteDateTime.Text = DateTime.Now.ToString();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DoubleAnimation a = new DoubleAnimation();
            a.Duration = TimeSpan.FromMilliseconds(500);

            if (!open)
            {
                a.To = 250;
                open = true;
            }
            else
            {
                a.To = 50;
                open = false;
            }

            animationGrid.BeginAnimation(WidthProperty, a);
        }
    }
}
