/*
 * Animates a settings panel between a collapsed height and a height taken from the screen work
 * area, and steps integer spinner values. Closing shrinks the control. When that animation ends,
 * it hides this view model and opens the settings view model. Opening grows the control. When that
 * animation ends, it fades opacity to 1 and then calls Init on the view model, so Init runs only
 * after the growth finishes.
 */
using welreTix.client.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Xceed.Wpf.Toolkit;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaktionslogik für DetectionSettingsControl.xaml
    /// </summary>
    public partial class DetectionSettingsControl : UserControl
    {
        /// <summary>
        /// Resolved from DataContext on every access; it yields null when the context is not a
        /// DetectionViewModel, and the completion handlers dereference it without checking.
        /// </summary>
        private DetectionViewModel Vm => DataContext as DetectionViewModel;

        public DetectionSettingsControl()
        {
            InitializeComponent();
        }

        public void CloseDetectionAnimation()
        {
            DoubleAnimation da = new DoubleAnimation();

            // The collapsed height is 160 no matter which header layout is active.
            da.To = 160;
            da.Duration = TimeSpan.FromSeconds(0.5);
            da.Completed += CloseDA_Completed;
            this.BeginAnimation(Control.HeightProperty, da);
        }

        private void CloseDA_Completed(object sender, EventArgs e)
        {
            Vm.IsOpen = false;
            ViewModelLocator.Current.Settings.IsOpen = true;
        }

        public void OpenDetectionAnimation()
        {
            DoubleAnimation da = new DoubleAnimation();

            if (GlobalData.CustomizingHeaderOnTop)
            {
                // With a 1040-pixel work area this targets 887 pixels; the header-on-top branch
                // subtracts 48 more than the other one.
                da.To = SystemParameters.WorkArea.Height - 153;
            }
            else
            {
                da.To = SystemParameters.WorkArea.Height - 105;
            }

            da.Duration = TimeSpan.FromSeconds(0.5);
            da.Completed += OpenDA_Completed;
            this.BeginAnimation(Control.HeightProperty, da);
        }

        private void OpenDA_Completed(object sender, EventArgs e)
        {
            DoubleAnimation da = new DoubleAnimation();

            da.To = 1;
            da.Duration = TimeSpan.FromSeconds(0.5);

            this.BeginAnimation(Control.OpacityProperty, da);

            // Init is called only after the height animation completes, while the opacity fade is
            // still running.
            Vm.Init();
        }

        private void ButtonSpinner_Spin(object sender, SpinEventArgs e)
        {
            var spinner = (ButtonSpinner)sender;

            // Content must hold a boxed int for this unboxing cast to succeed; each spin moves the
            // value by exactly one.
            int value = (int)spinner.Content;
            if (e.Direction == SpinDirection.Increase)
            {
                value++;
            }
            else
            {
                value--;
            }

            spinner.Content = value;
        }
    }
}
