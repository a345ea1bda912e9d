/*
 * Code-behind for the settings panel. It opens by animating Height toward the work area and then
 * fading Opacity to 1, and it closes by shrinking Height to 160 before handing visibility back to
 * the main view model.
 */
using H.NotifyIcon;
using welreTix.client.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using CheckBox = System.Windows.Controls.CheckBox;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using UserControl = System.Windows.Controls.UserControl;

namespace welreTix.client.Controls
{
	public partial class SettingsControl : UserControl
	{
		private ViewModel.SettingsViewModel Vm
		{
			get { return DataContext as ViewModel.SettingsViewModel; }
		}

		public SettingsControl()
		{
			InitializeComponent();
		}
    public void CloseSettingsAnimation()
    {
			DoubleAnimation CloseDA = new();
			CloseDA.To = 160;
			CloseDA.Duration = TimeSpan.FromSeconds(0.5);
			CloseDA.Completed += CloseDA_Completed;

			// With no From value the animation starts at the current Height, and BeginAnimation
			// replaces any running one. Closing mid-open therefore shrinks from wherever the panel
			// stands, and the end value is held afterward.
			this.BeginAnimation(HeightProperty, CloseDA);
		}

		private void CloseDA_Completed(object? sender, EventArgs e)
		{
			Vm.IsOpen = false;
			ViewModelLocator.Current.Main.IsOpen = true;
		}
		public void OpenSettingsAnimation()
		{
			DoubleAnimation OpenDA = new();

			if (GlobalData.CustomizingHeaderOnTop)
				OpenDA.To = SystemParameters.WorkArea.Height - 153;
			else
				OpenDA.To = SystemParameters.WorkArea.Height - 105;
			OpenDA.Duration = TimeSpan.FromSeconds(0.5);
			OpenDA.Completed += OpenDA_Completed;

			this.BeginAnimation(HeightProperty, OpenDA);
		}
		private void OpenDA_Completed(object? sender, EventArgs e)
		{
			DoubleAnimation OpenDA = new();
			OpenDA.To = 1;
			OpenDA.Duration = TimeSpan.FromSeconds(0.5);
			this.BeginAnimation(OpacityProperty, OpenDA);
		}
	}
}
