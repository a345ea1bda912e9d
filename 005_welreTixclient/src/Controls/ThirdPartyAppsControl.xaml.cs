/*
 * Code-behind for the third-party apps panel, with half-second open and close animations. Opening
 * grows Height toward the work area minus the header reserve, then fades Opacity to 1 and calls
 * the view model's Init. Closing shrinks Height to 160 and sets IsOpen to false without reopening
 * the main view.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using welreTix.client.ViewModel;
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using PngBitmapDecoder = System.Windows.Media.Imaging.PngBitmapDecoder;
using Rectangle = System.Windows.Shapes.Rectangle;
using UserControl = System.Windows.Controls.UserControl;

namespace welreTix.client.Controls
{
	public partial class ThirdPartyAppsControl : UserControl
	{
		private ThirdPartyAppViewModel Vm
		{
			// Uses as, so this yields null instead of throwing when DataContext holds another
			// type.
			get { return DataContext as ThirdPartyAppViewModel; }
		}

		public ThirdPartyAppsControl()
		{
			InitializeComponent();
		}
    public void CloseThirdPartyAppsAnimation()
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
		}
		public void OpenThirdPartyAppsAnimation()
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
			// Init follows each completed open, so the data is prepared after every reopen, not
			// only the first.
			Vm.Init();
		}
	}
}
