/*
 * Handles a click on a Windows toast notification: on the WPF UI thread it brings the first open
 * window forward and, if the notification's arguments parse as a Guid, has that window scroll to
 * and open the matching task.
 */
using System;
using Microsoft.Toolkit.Uwp.Notifications;
using System.Runtime.InteropServices;
using System.Windows;

namespace welreTix.client.Win10SDK
{
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces(typeof(NotificationActivator.INotificationActivationCallback))]
	[Guid("23A5B06E-20BB-4E7E-A0AC-6982ED6A6041"), ComVisible(true)]
	public class MyNotificationActivator : NotificationActivator
	{
		public override void OnActivated(string invokedArgs, NotificationUserInput userInput, string appUserModelId)
		{
			// Invoke runs the body synchronously on the UI thread, which owns the window
			// collection.
			Application.Current.Dispatcher.Invoke(() =>
			{
				if (OpenWindowIfNeeded())
				{
					if (!string.IsNullOrWhiteSpace(invokedArgs))
					{
						// An argument that is not a Guid is ignored after the window is shown.
						if (Guid.TryParse(invokedArgs, out _))
						{
							if (Application.Current.Windows.Count > 0)
							{
								(Application.Current.Windows[0] as MainWindow).ScrollAndOpenTask(Guid.Parse(invokedArgs));
							}
						}
					}
				}
			});
		}
		private bool OpenWindowIfNeeded()
		{
			if (Application.Current.Windows.Count > 0 && Application.Current.Windows.Count > 0)
			{
				(Application.Current.Windows[0] as MainWindow).ShowMainWindow();
				Application.Current.Windows[0].Activate();
				return true;
			}
			// With no open window nothing is shown, so the caller skips the arguments.
			return false;
		}
	}
}
