/*
 * Slides a maintenance panel open and shut by animating its height over half a second. Opening
 * grows it to nearly the work-area height and then fades it in to full opacity. Closing shrinks it
 * to 160 and, once that finishes, marks the maintenance view model closed and the settings view
 * model open. The close path needs the DataContext to be a MaintenanceViewModel.
 */
using welreTix.client.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaktionslogik für MaintenanceControl.xaml
    /// </summary>
    public partial class MaintenanceControl : UserControl
    {
        /// <summary>
        /// Null whenever the DataContext is not a MaintenanceViewModel, so the close completion
        /// depends on that binding.
        /// </summary>
        private MaintenanceViewModel Vm => DataContext as MaintenanceViewModel;

        public MaintenanceControl()
        {
            InitializeComponent();
        }

        public void CloseMaintenanceAnimation()
        {
            System.Windows.Media.Animation.DoubleAnimation a = new System.Windows.Media.Animation.DoubleAnimation();
            a.To = 160;
            a.Duration = System.TimeSpan.FromSeconds(0.5);
            a.Completed += this.CloseDA_Completed;
            this.BeginAnimation(HeightProperty, a);
        }

        private void CloseDA_Completed(object sender, EventArgs e)
        {
            this.Vm.IsOpen = false;
            // Hands the visible state over to settings, so the two panels swap only after the
            // shrink has finished.
            ViewModel.ViewModelLocator.Current.Settings.IsOpen = true;
        }

        public void OpenMaintenanceAnimation()
        {
            System.Windows.Media.Animation.DoubleAnimation a = new System.Windows.Media.Animation.DoubleAnimation();
            // The header's position decides the margin: with a work area 1040 high, the target is
            // 887 when the header is on top and 935 otherwise.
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
