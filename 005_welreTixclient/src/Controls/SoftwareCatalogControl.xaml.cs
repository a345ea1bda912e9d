/*
 * Code-behind for the software catalog panel, animated open and closed over half a second each.
 * Opening grows Height toward the work area, then starts an Opacity fade to 1 and calls the view
 * model's Init, so the catalog is populated only after the panel reaches full size. Closing
 * shrinks Height to 160 and clears IsOpen but leaves the main view model untouched.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using welreTix.client.ViewModel;
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.IO;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using PngBitmapDecoder = System.Windows.Media.Imaging.PngBitmapDecoder;
using Rectangle = System.Windows.Shapes.Rectangle;
using UserControl = System.Windows.Controls.UserControl;

namespace welreTix.client.Controls
{
	public partial class SoftwareCatalogControl : UserControl
	{
		private SoftwareCatalogViewModel Vm
		{
			get { return DataContext as SoftwareCatalogViewModel; }
		}

		public SoftwareCatalogControl()
		{
			InitializeComponent();
		}

		public void CloseSoftwareCatalogAnimation()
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
		public void OpenSoftwareCatalogAnimation()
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
			// Runs on every completed open, after the fade has been started, so reopening the
			// panel initializes the view model again.
			Vm.Init();
		}
	}
}
