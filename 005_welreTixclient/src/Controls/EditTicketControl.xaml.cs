/*
 * Runs the same open and close height animations as the detection panel, here on a ticket editing
 * control. Closing shrinks the control to 160 and then marks its view model closed and the main
 * view model open. Opening grows it to a height based on the work area and then fades opacity to
 * 1, with no view model initialization afterwards.
 */
using welreTix.client.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaktionslogik für EditTicketControl.xaml
    /// </summary>
    public partial class EditTicketControl : UserControl
    {
        private EditTicketViewModel Vm => DataContext as EditTicketViewModel;

        public EditTicketControl()
        {
            InitializeComponent();
            // The control is handed to its view model right after XAML loading, so DataContext
            // must already resolve to an EditTicketViewModel at this point.
            Vm.UIInit(this);
        }

        public void CloseEditTicketAnimation()
        {
            DoubleAnimation da = new DoubleAnimation();

            da.To = 160;
            da.Duration = TimeSpan.FromSeconds(0.5);
            da.Completed += CloseDA_Completed;
            this.BeginAnimation(Control.HeightProperty, da);
        }

        private void CloseDA_Completed(object sender, EventArgs e)
        {
            Vm.IsOpen = false;
            // The main view is reopened only once the shrink animation has completed.
            ViewModelLocator.Current.Main.IsOpen = true;
        }

        public void OpenEditTicketAnimation()
        {
            DoubleAnimation da = new DoubleAnimation();

            if (GlobalData.CustomizingHeaderOnTop)
            {
                // For example, a 1040-pixel work area gives 887 here and 935 in the other branch.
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
        }
    }
}
