/*
 * Code-behind for the software panel. Opening grows Height toward the work area and then fades
 * Opacity to 1. Closing shrinks Height to 160 and then moves IsOpen from this view model to the
 * main one.
 */
using welreTix.client.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using UserControl = System.Windows.Controls.UserControl;

namespace welreTix.client.Controls
{
	public partial class SoftwareControl : UserControl
	{
		private SoftwareViewModel Vm
		{
			get { return DataContext as SoftwareViewModel; }
		}

		public SoftwareControl()
		{
			InitializeComponent();
		}
    public void CloseSoftwareAnimation()
    {
			DoubleAnimation CloseDA = new();
			CloseDA.To = 160;
			CloseDA.Duration = TimeSpan.FromSeconds(0.5);
			CloseDA.Completed += CloseDA_Completed;

			this.BeginAnimation(HeightProperty, CloseDA);
		}

		private void CloseDA_Completed(object? sender, EventArgs e)
		{
			Vm.IsOpen = false;
			ViewModelLocator.Current.Main.IsOpen = true;
		}
		public void OpenSoftwareAnimation()
		{
			DoubleAnimation OpenDA = new();
			if(GlobalData.CustomizingHeaderOnTop)
				OpenDA.To = SystemParameters.WorkArea.Height - 153;
			else
				OpenDA.To = SystemParameters.WorkArea.Height - 105;
			OpenDA.Duration = TimeSpan.FromSeconds(0.5);
			OpenDA.Completed += OpenDA_Completed;

			this.BeginAnimation(HeightProperty, OpenDA);
		}
		private void OpenDA_Completed(object? sender, EventArgs e)
		{
			// Created only once the height animation has completed, so the fade begins with the
			// panel at full size and ends about one second after the open call.
			DoubleAnimation OpenDA = new();
			OpenDA.To = 1;
			OpenDA.Duration = TimeSpan.FromSeconds(0.5);
			this.BeginAnimation(OpacityProperty, OpenDA);
		}
	}
}
