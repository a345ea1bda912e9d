/*
 * Animates the control's height between a collapsed 160 units and nearly the full work-area
 * height, then fades it in. Closing shrinks the height first; only when that animation ends does
 * it clear IsOpen on the AssignmentCtrlViewModel and set IsOpen on the main view model. Opening
 * grows the height first and only then animates Opacity to 1, so the content appears after the
 * panel has reached its size.
 */
using welreTix.client.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaction logic for AssignmentControl.xaml
    /// </summary>
    public partial class AssignmentControl : UserControl
    {
        /// <summary>
        /// Read from DataContext on each access, so it follows any later change of DataContext; it
        /// is null when the DataContext is of another type.
        /// </summary>
        private AssignmentCtrlViewModel Vm { get => this.DataContext as AssignmentCtrlViewModel; }

        public AssignmentControl()
        {
            InitializeComponent();
        }

        public void CloseControlAnimation()
        {
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            doubleAnimation.To = 160;
            doubleAnimation.Duration = TimeSpan.FromSeconds(.5);
            doubleAnimation.Completed += CloseDA_Completed;
            this.BeginAnimation(UserControl.HeightProperty, doubleAnimation);
        }

        private void CloseDA_Completed(object sender, EventArgs e)
        {
            Vm.IsOpen = false;
            ViewModelLocator.Current.Main.IsOpen = true;
        }

        public void OpenControlAnimation()
        {
            DoubleAnimation doubleAnimation = new DoubleAnimation();
            if (GlobalData.CustomizingHeaderOnTop)
            {
                // The header-on-top layout subtracts more from the work area. For example, a
                // 1040-unit work area gives a target of 887 here and 935 otherwise.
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
