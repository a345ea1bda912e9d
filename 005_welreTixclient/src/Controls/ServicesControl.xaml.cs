/*
 * Code-behind for a panel that expands and collapses with half-second WPF height animations.
 * Opening grows Height toward the work area, then fades Opacity to 1 once that finishes. Closing
 * shrinks Height to 160 and, on completion, sets the services view model's IsOpen to false and the
 * main view model's IsOpen to true. State is shared only through the DataContext view model,
 * GlobalData and ViewModelLocator.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using welreTix.client.ViewModel;
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using UserControl = System.Windows.Controls.UserControl;

namespace welreTix.client.Controls
{
	public partial class ServicesControl : UserControl
	{
		private ViewModel.ServicesViewModel Vm
		{
			get { return DataContext as ViewModel.ServicesViewModel; }
		}

		public ServicesControl()
		{
			InitializeComponent();
		}
    public void CloseServicesAnimation()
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
		public void OpenServicesAnimation()
		{
			DoubleAnimation OpenDA = new();
			// The two header layouts reserve different space: with a work area 1040 high, the
			// panel opens to 887 when the header is on top and to 935 otherwise.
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
			DoubleAnimation OpenDA = new();
			OpenDA.To = 1;
			OpenDA.Duration = TimeSpan.FromSeconds(0.5);
			this.BeginAnimation(OpacityProperty, OpenDA);
		}
	}
}
