/*
 * Collapses the backup panel to 160 units of height or expands it to nearly the full work area,
 * animating over half a second. Closing waits for the height animation to finish before clearing
 * IsOpen on the BackupViewModel held in DataContext. Opening grows the height first and then fades
 * Opacity up to 1, so the content shows only after the panel is full size.
 */
using welreTix.client.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaction logic for BackupControl.xaml
    /// </summary>
    public partial class BackupControl : UserControl
    {
        /// <summary>
        /// Evaluated on each access from the current DataContext; null if that is not a
        /// BackupViewModel.
        /// </summary>
        private BackupViewModel Vm { get => this.DataContext as BackupViewModel; }
        
        public BackupControl()
        {
            InitializeComponent();
        }

        public void CloseBackupAnimation()
        {
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            doubleAnimation.To = 160;
            doubleAnimation.Duration = TimeSpan.FromSeconds(.5);
            doubleAnimation.Completed += CloseDA_Completed;
            this.BeginAnimation(UserControl.HeightProperty, doubleAnimation);
        }

        private void CloseDA_Completed(object sender, EventArgs e)
        {
            // Runs only after the collapse finishes, so the view model is marked closed once the
            // panel has reached 160 units.
            Vm.IsOpen = false;
        }

        public void OpenBackupAnimation()
        {
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            if (GlobalData.CustomizingHeaderOnTop)
            {
                // With the header on top, 48 more units are taken off. For example, a 1040-unit
                // work area yields 887 instead of 935.
                doubleAnimation.To = SystemParameters.WorkArea.Height - 153;
            }
            else 
            {
                doubleAnimation.To = SystemParameters.WorkArea.Height - 105;
            }
            doubleAnimation.Duration = TimeSpan.FromSeconds(.5);
            doubleAnimation.Completed += OpenDA_Completed;
            this.BeginAnimation(UserControl.HeightProperty, doubleAnimation);
        }

        private void OpenDA_Completed(object sender, EventArgs e)
        {
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            doubleAnimation.To = 1;
            doubleAnimation.Duration = TimeSpan.FromSeconds(.5);
            this.BeginAnimation(UserControl.OpacityProperty, doubleAnimation);
        }
    }
}
