/*
 * Slides a service management panel open and shut by animating its height over half a second.
 * Opening grows it to the work-area height minus a header margin and then fades it in to full
 * opacity. Closing shrinks it to 160 and then marks the view model closed.
 */
using welreTix.client.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaktionslogik für ServiceManagementControl.xaml
    /// </summary>
    public partial class ServiceManagementControl : UserControl
    {
        /// <summary>
        /// Null unless the DataContext is a ServiceManagerViewModel, which the close completion
        /// requires.
        /// </summary>
        private ServiceManagerViewModel Vm => DataContext as ServiceManagerViewModel;

        public ServiceManagementControl()
        {
            InitializeComponent();
        }

        public void CloseServiceManagementAnimation()
        {
            System.Windows.Media.Animation.DoubleAnimation a = new System.Windows.Media.Animation.DoubleAnimation();
            // Once complete, the animation holds the height at 160, because BeginAnimation keeps
            // the final value by default.
            a.To = 160;
            a.Duration = System.TimeSpan.FromSeconds(0.5);
            a.Completed += this.CloseDA_Completed;
            this.BeginAnimation(HeightProperty, a);
        }

        private void CloseDA_Completed(object sender, EventArgs e)
        {
            this.Vm.IsOpen = false;
        }

        public void OpenServiceManagementAnimation()
        {
            System.Windows.Media.Animation.DoubleAnimation a = new System.Windows.Media.Animation.DoubleAnimation();
            // Subtracts 153 when the header is on top and 105 otherwise, so a work area 1040 high
            // gives 887 or 935.
            if (GlobalData.CustomizingHeaderOnTop)
                a.To = SystemParameters.WorkArea.Height - 153;
            else
                a.To = SystemParameters.WorkArea.Height - 105;
            a.Duration = System.TimeSpan.FromSeconds(0.5);
            a.Completed += this.OpenDA_Completed;
            this.BeginAnimation(HeightProperty, a);
        }

        private void OpenDA_Completed(object sender, EventArgs e)
        {
            System.Windows.Media.Animation.DoubleAnimation a = new System.Windows.Media.Animation.DoubleAnimation();
            a.To = 1.0;
            a.Duration = System.TimeSpan.FromSeconds(0.5);
            this.BeginAnimation(OpacityProperty, a);
        }
    }
}
