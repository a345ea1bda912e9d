/*
 * Lets the user copy the assignment code to the clipboard and slide a panel in and out by
 * animating its left margin between -295 and 0. Opening the panel first runs a helper executable
 * with elevation and only proceeds if it reports exit code 42, while closing needs no check. The
 * elevation check blocks until the helper exits.
 */
using welreTix.client.Helper;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaction logic for AssignCodeControl.xaml
    /// </summary>
    public partial class AssignCodeControl : UserControl
    {
        public AssignCodeControl()
        {
            InitializeComponent();
        }

        private void CopyToClipboardGrid_MouseDown(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(GlobalData.AssignmentCode);
        }

        private void MaskedTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void animation_button_Click(object sender, RoutedEventArgs e)
        {
            // Walks up the fixed XAML nesting from button to Grid to Border to StackPanel, and a
            // different nesting makes a cast yield null and throws here.
            StackPanel sp = ((((sender as Button).Parent as Grid).Parent as Border).Parent as StackPanel);
            // A left margin of -295 is the collapsed position. While an animation runs, Margin
            // reports the animated value, so a click mid-slide takes the else branch and collapses
            // the panel.
            if (sp.Margin.Left == -295)
            {
                if (CheckForAdminuser())
                {
                    // Slides the panel fully into view over 500 ms, keeping the 3-pixel top and
                    // bottom margins.
                    ThicknessAnimation ta = new ThicknessAnimation();
                    ta.From = new Thickness(-295, 3, 0, 3);
                    ta.To = new Thickness(0, 3, 0, 3);
                    ta.Duration = new Duration(TimeSpan.FromMilliseconds(500));
                    sp.BeginAnimation(FrameworkElement.MarginProperty, ta);
                }
            }
            else
            {
                ThicknessAnimation ta = new ThicknessAnimation();
                ta.From = new Thickness(0, 3, 0, 3);
                ta.To = new Thickness(-295, 3, 0, 3);
                ta.Duration = new Duration(TimeSpan.FromMilliseconds(500));
                sp.BeginAnimation(FrameworkElement.MarginProperty, ta);
            }
        }
        /// <summary>
        /// Returns true only when the elevated helper exits with code 42, and false on any other
        /// code or any exception.
        /// </summary>
        private bool CheckForAdminuser()
        {
            try
            {
                // The helper is expected next to the running assembly.
                string fileLoc = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + "\\welreTix.admincheck.exe";
                // The "runas" verb asks Windows for elevation and needs UseShellExecute set to
                // true.
                Process p = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        FileName = fileLoc,
                        Arguments = string.Empty,
                        UseShellExecute = true,
                        Verb = "runas"
                    }
                };
                GlobalData.logger.Info(p.StartInfo.Arguments);
                p.Start();
                // Blocks the calling thread, here the UI thread, until the helper exits.
                p.WaitForExit();
                if (p.ExitCode != 42) { return false; }
                else { return true; }
            }
            catch (Exception e)
            {
                // Covers a missing helper file and a refused elevation prompt, which then count as
                // not admin.
                GlobalData.logger.Error("CheckForAdminuser " + e.ToString());
            }
            return false;
        }

        private void StartRemote_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
