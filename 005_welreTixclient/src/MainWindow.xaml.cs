/*
 * A tray-driven side panel that listens to static events from the ticket, task-event and TCP
 * controllers, to GlobalData and to display-setting changes, and turns each event into a small
 * popup anchored to the bottom-right of the work area, with UI work run on this window's thread
 * via Dispatcher.Invoke. Popups that must stay single (gateway, remote user, deployment, block
 * screen) live in fields that are created on show and closed and nulled on hide. Gateway session
 * state is shared with GatewayViewModel through IsViewStarted and IsEndStart, which the
 * CreateGatewayRoom, EndedRoom and Ended handlers read, set and poll. The panel itself is shown
 * and hidden by slide animations on AnimationGrid that keep GlobalData.MainWindowIsVisible in
 * step, and the ticket list loads more items when scrolled to its end.
 */
using welreTix.client.Controller;
using welreTix.client.Controls;
using welreTix.client.Helper;
using welreTix.client.Models.RemoteModel;
using welreTix.client.ServiceModels;
using welreTix.client.ViewModel;
using welreTix.client.WebAPI;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IncrementalLoadingTest.ISupportIncrementalLoading;
using WinForms = System.Windows.Forms;
using DeviceTaskEventSubType = welreTix.netcore.Enum.DeviceTaskEventSubType;

namespace welreTix.client
{
	/// <summary>
	/// Interaktionslogik für MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Each of these fields holds the one open instance of its popup, and null means none is
		/// open. The TCP handlers and the Show methods test these fields before creating a popup
		/// and reset them to null after closing it.
		/// </summary>
		private Controls.GatewayWindow gateway;
		private Controls.RemoteUserWindow remoteUserWindow;
		private Controls.DeploymentWindow deploymentWindow;
		private Controls.BlockScreenWindow blockscreenWindow;

		/// <summary>
		/// Set while a load-more request is waiting or running, so that ScrollChanged and
		/// ListView_Loaded cannot start overlapping loads.
		/// </summary>
		private bool IncrementalLock = false;
		/// <summary>
		/// Set by ListView_Loaded; until then ListView_ScrollChanged ignores every event.
		/// </summary>
		private bool listViewLoaded = false;

		/// <summary>
		/// Used by EnableBlur to apply an accent policy to this window's HWND.
		/// </summary>
		[DllImport("user32.dll")]
		internal static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);

		[DllImport("user32.dll")]
		public static extern bool EnumDisplaySettings(string lpszDeviceName, int iModeNum, ref DEVMODE lpDevMode);

		public static event EventHandler ChangedUrlConcluded;

		/// <summary>
		/// Raises ChangedUrlConcluded with the url string as the sender and null event args, so
		/// subscribers must cast sender to string to read it.
		/// </summary>
		public static void ChangedUrlConcludedEx(string url)
		{
			ChangedUrlConcluded?.Invoke(url, null);
		}

		/// <summary>
		/// Raised by the Ended handler with null sender and args just before it starts waiting for
		/// the gateway view to leave its running state.
		/// </summary>
		public static event EventHandler EndStart;

		public static bool IsBackground { get; set; }

		/// <summary>
		/// Yields null when DataContext is not a MainViewModel, and callers dereference it without
		/// checking.
		/// </summary>
		private MainViewModel Vm { get { return this.DataContext as MainViewModel; } }

		/// <summary>
		/// A window that covers the primary screen to the left of the panel. It is created when a
		/// tray click opens the panel and closed by Min_Button_Click.
		/// </summary>
		public CloseClientWindow CloseClientWin { get; set; }

		/// <summary>
		/// The handlers are attached to static events, and their UI work is wrapped in
		/// Dispatcher.Invoke so it runs on this window's thread whichever thread raises the event.
		/// </summary>
		public MainWindow()
		{
			this.InitializeComponent();
			IsBackground = true;
			taskbaricon.TrayLeftMouseDown += new RoutedEventHandler(this.Taskbaricon_TrayLeftMouseDown);
			taskbaricon.TrayRightMouseDown += Taskbaricon_TrayRightMouseDown;
			this.Loaded += MainWindow_Loaded;

			Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(this.SystemEvents_DisplaySettingsChanged);
			TicketController.TicketChanges += TicketController_TicketChanges;
			TaskEventController.TaskEvent += TaskEventController_TaskEvent;
			TcpMethods.TcpEvent += TcpMethods_TcpEvent;
			GlobalData.CloseClientEvent += GlobalData_CloseClientEvent;
			GlobalData.ShutdownClientEvent += GlobalData_ShutdownClientEvent;
		}

		private void Taskbaricon_TrayRightMouseDown(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// The payload arrives as the sender (a TcpEventClass), not in e. Replies go back through
		/// TcpMethods.SendMessageTcp as JSON TcpEventClass values whose TcpEnum is Ended and whose
		/// Data carries the outcome text. Many enum cases are accepted and do nothing here.
		/// </summary>
		private async void TcpMethods_TcpEvent(object sender, EventArgs e)
		{
			if (sender == null) return;
			TcpEventClass tcpData = sender as TcpEventClass;
			switch (tcpData.TcpEnum)
			{
				case TcpEventEnum.CreateGatewayRoom:
					// A gateway window is created only while IsViewStarted is null. Example: the
					// first request finds null, shows the window and sets true; a second request
					// then finds true and gets "another session"; if the constructor or Show
					// throws, the state becomes false and the error text is sent back.
					this.Dispatcher.Invoke(() =>
					{
						if (ViewModelLocator.Current.GatewayViewModel.IsViewStarted ==null)
						{
							ViewModelLocator.Current.GatewayViewModel.IsViewStarted = null;
							try
							{
								gateway = new GatewayWindow();
								gateway.Show();
								ViewModelLocator.Current.GatewayViewModel.IsViewStarted = true;
							}
							catch (Exception createRoomEx)
							{
								ViewModelLocator.Current.GatewayViewModel.IsViewStarted = false;
								TcpMethods.SendMessageTcp(10001, TcpMethods.ConvertToJson(new TcpEventClass() { TcpEnum = TcpEventEnum.Ended, Data = "Error " + createRoomEx.Message }));
							}
						}
						else
						{
							TcpMethods.SendMessageTcp(10001, TcpMethods.ConvertToJson(new TcpEventClass() { TcpEnum = TcpEventEnum.Ended, Data = "another session" }));
						}
					});
					break;
				// Clears the device overview list, closes the gateway window and resets
				// IsViewStarted to null so a later CreateGatewayRoom is accepted again. A failure
				// in Close is logged, and the reset still runs. Nothing happens when no gateway
				// window exists.
				case TcpEventEnum.EndedRoom:
					GlobalData.logger.Error("end room ex2:");
					if (gateway != null)
					{
						GlobalData.logger.Error("end room ex1:");
						this.Dispatcher.Invoke(() =>
						{
							ViewModelLocator.Current.GatewayViewModel.OverViewDevices = new System.Collections.ObjectModel.ObservableCollection<ViewModel.DeviceGatewayOverViewViewModel>();
							try
							{
								gateway.Close();
								GlobalData.logger.Error("end room ex1:");
								gateway = null;
							}
							catch (Exception closeRoomEx)
							{
								GlobalData.logger.Error("end room ex:" + closeRoomEx.Message);
							}
							ViewModelLocator.Current.GatewayViewModel.IsViewStarted = null;
						});
					}
					break;
				// Data "TRUE" collapses the tray icon and "FALSE" shows it. Any other value leaves
				// it as it is, because the comparison is exact.
				case TcpEventEnum.HideTrayIcon:
					if (tcpData != null)
					{
						if (tcpData.Data == "TRUE")
						{
							this.taskbaricon.Visibility = Visibility.Collapsed;
						}
						if (tcpData.Data == "FALSE")
						{
							this.taskbaricon.Visibility = Visibility.Visible;
						}
					}
					break;
				// ShowBlockScreenWindow does not read its argument and toggles, so a second
				// BlockScreen message closes the window opened by the first.
				case TcpEventEnum.BlockScreen:
					ShowBlockScreenWindow(true);
					break;
				case TcpEventEnum.StartInstallStoreApp:
					// Data is split on ';' and the second field is the app name. Example:
					// "x;MyApp" gives "MyApp", which the deployment window shows as "myapp".
					string appNameExt = tcpData.Data.Split(';')[1];
					ShowDeploymentWindow(appNameExt, true);
					break;
				case TcpEventEnum.InstallStoreAppFinished:
					ShowDeploymentWindow("", false);
					break;
				// Runs only when a gateway window exists and no end is already in progress. It
				// first waits up to one minute for IsViewStarted to get a value. If the value is
				// true it then raises EndStart and waits up to two minutes for the view to leave
				// true, and it always replies with one of "not now", "ends", "ends cant" or "ok".
				case TcpEventEnum.Ended:
					if (gateway != null)
					{
						// When GatewayViewModel is null the ?. gives null, which is not equal to
						// false, so the whole block is skipped.
						if (ViewModelLocator.Current.GatewayViewModel?.IsEndStart == false)
						{
							switch (ViewModelLocator.Current.GatewayViewModel.IsViewStarted.HasValue)
							{
								case false:
									// No value yet means the view is still being created.
									// IsEndStart is set so a second Ended message is ignored
									// meanwhile, and the state is polled every 100 ms for at most
									// one minute, about 600 checks.
									var cts2 = new System.Threading.CancellationTokenSource();
									cts2.CancelAfter(new TimeSpan(0, 1, 0));
									ViewModelLocator.Current.GatewayViewModel.IsEndStart = true;
									while (!ViewModelLocator.Current.GatewayViewModel.IsViewStarted.HasValue && !cts2.IsCancellationRequested)
									{
										await System.Threading.Tasks.Task.Delay(100);
									}
									// Leaving the loop means either the minute ran out or HasValue
									// became true. A timeout answers "not now", a false state answers
									// "ends", and both reset IsEndStart before returning.
									if (cts2.IsCancellationRequested)
									{
										TcpMethods.SendMessageTcp(10001, TcpMethods.ConvertToJson(new TcpEventClass() { TcpEnum = TcpEventEnum.Ended, Data = "not now" }));
										ViewModelLocator.Current.GatewayViewModel.IsEndStart = false;
										return;
									}
									else if (ViewModelLocator.Current.GatewayViewModel.IsViewStarted.HasValue && !ViewModelLocator.Current.GatewayViewModel.IsViewStarted.Value)
									{
										TcpMethods.SendMessageTcp(10001, TcpMethods.ConvertToJson(new TcpEventClass() { TcpEnum = TcpEventEnum.Ended, Data = "ends" }));
										ViewModelLocator.Current.GatewayViewModel.IsViewStarted = null;
										ViewModelLocator.Current.GatewayViewModel.IsEndStart = false;
										return;
									}
									// Leaving the wait with IsViewStarted true falls through to
									// the stopping phase below, with IsEndStart still set.
									break;
								// The view already failed to start. The handler replies "ends" and
								// resets the state to null; IsEndStart was false on entry, so it
								// is left alone.
								case true:
									if (!ViewModelLocator.Current.GatewayViewModel.IsViewStarted.Value)
									{
										TcpMethods.SendMessageTcp(10001, TcpMethods.ConvertToJson(new TcpEventClass() { TcpEnum = TcpEventEnum.Ended, Data = "ends" }));
										ViewModelLocator.Current.GatewayViewModel.IsViewStarted = null;
										return;
									}
									break;
							}
							// Reached only when IsViewStarted holds true.
							if (ViewModelLocator.Current.GatewayViewModel.IsViewStarted.Value)
							{
								// EndStart asks the gateway view to stop, and the loop below
								// treats any IsViewStarted value other than true as stopped.
								ViewModelLocator.Current.GatewayViewModel.IsEndStart = true;
								EndStart?.Invoke(null, null);
								var cts3 = new System.Threading.CancellationTokenSource();
								cts3.CancelAfter(new TimeSpan(0, 2, 0));
								// Polls every 100 ms for at most two minutes, about 1200 checks.
								while (!cts3.IsCancellationRequested && ViewModelLocator.Current.GatewayViewModel.IsViewStarted == true)
								{
									await System.Threading.Tasks.Task.Delay(100);
								}
								// Timed out. IsViewStarted is reset to null before the forced
								// Close, so a new room can be requested even if Close throws.
								if (cts3.IsCancellationRequested)
								{
									TcpMethods.SendMessageTcp(10001, TcpMethods.ConvertToJson(new TcpEventClass() { TcpEnum = TcpEventEnum.Ended, Data = "ends cant" }));
									ViewModelLocator.Current.GatewayViewModel.IsViewStarted = null;
									// Invoke runs the async lambda on the UI thread and returns
									// its Task, which is awaited here.
									await this.Dispatcher.Invoke(async () =>
									{
										gateway.Close();
										ViewModelLocator.Current.GatewayViewModel.IsEndStart = false;
										gateway = null;
									});
								}
								else
								{
									// The view stopped in time. The ?. is needed because an
									// EndedRoom message handled during the await can already have
									// closed the gateway window and set it to null.
									TcpMethods.SendMessageTcp(10001, TcpMethods.ConvertToJson(new TcpEventClass() { TcpEnum = TcpEventEnum.Ended, Data = "ok" }));
									ViewModelLocator.Current.GatewayViewModel.IsViewStarted = null;
									await this.Dispatcher.Invoke(async () =>
									{
										gateway?.Close();
										ViewModelLocator.Current.GatewayViewModel.IsEndStart = false;
										gateway = null;
									});
								}
							}
						}
					}
					break;
				// Data is JSON for a TaskEventDto. The window is built with argument 1, where the
				// basic-user case below passes 0, and both are placed so their right and bottom
				// edges meet the work area's. Example: with the work area's right edge at 1920 and
				// a width of 300, Left is 1620.
				case TcpEventEnum.RemoteBackgroundUser:
					this.Dispatcher.Invoke(new Action(() =>
					{
						TaskEventDto taskEventDtoRemoteRequest = Newtonsoft.Json.JsonConvert.DeserializeObject<TaskEventDto>(tcpData.Data);
						RemoteRequestWindow _remoteRequestWindow = new RemoteRequestWindow(1) { TaskEventData = taskEventDtoRemoteRequest };
						_remoteRequestWindow.RemoteUser.Text += " " + taskEventDtoRemoteRequest.UserName;
						Rect workArea1 = SystemParameters.WorkArea;
						_remoteRequestWindow.Left = workArea1.Right - _remoteRequestWindow.Width;
						_remoteRequestWindow.Top = workArea1.Bottom - _remoteRequestWindow.Height;
						_remoteRequestWindow.Show();
					}));
					break;
				case TcpEventEnum.RemoteBackroundBasicUser:
					this.Dispatcher.Invoke(new Action(() =>
					{
						TaskEventDto taskEventDtoRemoteRequest = Newtonsoft.Json.JsonConvert.DeserializeObject<TaskEventDto>(tcpData.Data);
						RemoteRequestWindow _remoteRequestWindow = new RemoteRequestWindow(0) { TaskEventData = taskEventDtoRemoteRequest };
						_remoteRequestWindow.RemoteUser.Text += " " + taskEventDtoRemoteRequest.UserName;
						Rect workArea1 = SystemParameters.WorkArea;
						_remoteRequestWindow.Left = workArea1.Right - _remoteRequestWindow.Width;
						_remoteRequestWindow.Top = workArea1.Bottom - _remoteRequestWindow.Height;
						_remoteRequestWindow.Show();
					}));
					break;
				// The cases from here to the end of the switch take no action in this window.
				case TcpEventEnum.EndBackgroundSession:
					break;
				case TcpEventEnum.BackgroundSessionEnded:
					break;
				case TcpEventEnum.BackgroundSessionRejected:
					break;
				case TcpEventEnum.RoomLogOut:
					break;
				case TcpEventEnum.RoomStarted:
					break;
				case TcpEventEnum.RejectRoom:
					break;
				case TcpEventEnum.SendCtrlAltDelete:
					break;
				case TcpEventEnum.CreatedGatewayRoom:
					break;
				case TcpEventEnum.RejectGatewayRoom:
					break;
				case TcpEventEnum.StartedDevice:
					break;
				case TcpEventEnum.EndRoom:
					break;
				case TcpEventEnum.EndedGatewayRoom:
					break;
				case TcpEventEnum.ThreadChanged:
					break;
				case TcpEventEnum.RestartServices:
					break;
				case TcpEventEnum.EndGatewayRoom:
					break;
				case TcpEventEnum.ClientUpdate:
					break;
				case TcpEventEnum.CancelRemoteSession:
					break;
				case TcpEventEnum.ShowMessage:
					break;
				case TcpEventEnum.TaskEvent:
					break;
				case TcpEventEnum.CreateBasicDevice:
					break;
				case TcpEventEnum.HeartBeatBasicDevice:
					break;
				case TcpEventEnum.intelTDT:
					break;
				case TcpEventEnum.GetUiSettings:
					break;
				case TcpEventEnum.RebootWindow:
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Ends the process at once with exit code 0, skipping the close animation and
		/// Application.Shutdown.
		/// </summary>
		private void GlobalData_ShutdownClientEvent(object sender, EventArgs e)
		{
			System.Environment.Exit(0);
		}

		/// <summary>
		/// Copies a blur-behind AccentPolicy into unmanaged memory, points
		/// WindowCompositionAttributeData at it, applies it to this window's HWND and frees the
		/// buffer after the call. The handle must already exist, which is why MainWindow_Loaded
		/// calls this after the window has loaded.
		/// </summary>
		internal void EnableBlur()
		{
			var windowHelper = new WindowInteropHelper(this);

			var accent = new AccentPolicy();
			accent.AccentState = AccentState.ACCENT_ENABLE_BLURBEHIND;

			var accentStructSize = Marshal.SizeOf(accent);

			var accentPtr = Marshal.AllocHGlobal(accentStructSize);
			Marshal.StructureToPtr(accent, accentPtr, false);

			WindowCompositionAttributeData data = new WindowCompositionAttributeData();
			data.Attribute = WindowCompositionAttribute.WCA_ACCENT_POLICY;
			data.SizeOfData = accentStructSize;
			data.Data = accentPtr;

			SetWindowCompositionAttribute(windowHelper.Handle, ref data);

			Marshal.FreeHGlobal(accentPtr);
		}

		private void GlobalData_CloseClientEvent(object sender, EventArgs e)
		{
			CloseMainWindowAnimation();
		}

		/// <summary>
		/// The sender is a List&lt;TaskEventDto&gt;, and each entry's TaskEventSubType integer is
		/// cast to DeviceTaskEventSubType and handled on its own.
		/// </summary>
		private void TaskEventController_TaskEvent(object sender, EventArgs e)
		{
			List<TaskEventDto> eventDtos = sender as List<TaskEventDto>;
			GlobalData.logger.Info("TaskEventController_TaskEvent: events" + eventDtos?.ToString());
			foreach (TaskEventDto eventDto in eventDtos)
			{
				DeviceTaskEventSubType deviceTaskEventType = (DeviceTaskEventSubType)eventDto.TaskEventSubType;
				GlobalData.logger.Info("TaskEventController_TaskEvent: " + deviceTaskEventType.ToString());

				switch (deviceTaskEventType)
				{
					// Unlike the TCP paths, this request window is built with the parameterless
					// constructor.
					case DeviceTaskEventSubType.RequestRemoteServicesAccess:
						this.Dispatcher.Invoke(new Action(() =>
						{
							RemoteRequestWindow _remoteRequestWindow = new RemoteRequestWindow() { TaskEventData = eventDto };
							_remoteRequestWindow.RemoteUser.Text += " " + eventDto.UserName;
							Rect workArea1 = SystemParameters.WorkArea;
							_remoteRequestWindow.Left = workArea1.Right - _remoteRequestWindow.Width;
							_remoteRequestWindow.Top = workArea1.Bottom - _remoteRequestWindow.Height;

							_remoteRequestWindow.Show();
						}));
						break;
					case DeviceTaskEventSubType.MessageSend:
						// UserName and SubExtentionText are handed to MessageWindow.Show with a
						// single OK button.
						MessageWindow.Show(eventDto.UserName, eventDto.SubExtentionText, MessageBoxButton.OK, MessageWindowImage.None);
						break;
					case DeviceTaskEventSubType.RequestFiletransferAccess:
						this.Dispatcher.Invoke(new Action(() =>
						{
							FileTransferRequestControl fileTransferRequestControl = new FileTransferRequestControl() { TaskEventData = eventDto };
							fileTransferRequestControl.RemoteUser.Text += " " + eventDto.UserName;
							Rect workArea1 = SystemParameters.WorkArea;
							fileTransferRequestControl.Left = workArea1.Right - fileTransferRequestControl.Width;
							fileTransferRequestControl.Top = workArea1.Bottom - fileTransferRequestControl.Height;

							fileTransferRequestControl.Show();
						}));
						break;
					case DeviceTaskEventSubType.RemoteStarted:
						ShowRemoteAccess(eventDto.UserName, true);
						break;
					case DeviceTaskEventSubType.RemoteStopped:
						ShowRemoteAccess(eventDto.UserName, false);
						break;
					case DeviceTaskEventSubType.RemoteSessionRecordStarted:
						ShowRemoteRecording(true);
						break;
					case DeviceTaskEventSubType.RemoteSessionRecordStopped:
						ShowRemoteRecording(false);
						break;
					case DeviceTaskEventSubType.CreateBackGroundSession:
					case DeviceTaskEventSubType.BackgroundSessionStarted:
						this.Dispatcher.Invoke(new Action(() =>
						{
						}));
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Maps the three exact, case-sensitive strings to 0, 1 and 2. Any other text, including
		/// "UserBackground", gives -1.
		/// </summary>
		private int GetTaskType(string subExtentionText)
		{
			switch (subExtentionText)
			{
				case "userBackground":
					return 0;
				case "userForBasicBackground":
					return 1;
				case "anotherUserBackground":
					return 2;
				default:
					break;
			}
			return -1;
		}
		/// <summary>
		/// show creates the window only if none exists, so a second RemoteStarted keeps the first
		/// user's name on screen. Hiding closes the window and nulls the field so the next start
		/// builds a fresh one.
		/// </summary>
		private void ShowRemoteAccess(string userName, bool show)
		{
			this.Dispatcher.Invoke(new Action(() =>
			{
				if (show)
				{
					if (remoteUserWindow == null)
					{
						remoteUserWindow = new RemoteUserWindow();
						remoteUserWindow.RemoteUser.Text = userName;
						Rect workArea1 = SystemParameters.WorkArea;
						remoteUserWindow.Left = workArea1.Right - remoteUserWindow.Width;
						remoteUserWindow.Top = workArea1.Bottom - remoteUserWindow.Height;

						remoteUserWindow.Show();
					}
				}
				else
				{
					if (remoteUserWindow != null)
					{
						remoteUserWindow.Close();
						remoteUserWindow = null;
					}
				}
			}));

		}
		/// <summary>
		/// Resizes the existing remote-user window: 95 high with a 45 px recording row and the
		/// start time, or 50 high with the row collapsed to 0. It then re-anchors the bottom edge,
		/// since the height changed. Example: with the work area bottom at 1040, Top becomes 945
		/// while recording and 990 after. Without a window nothing happens.
		/// </summary>
		private void ShowRemoteRecording(bool show)
		{
			this.Dispatcher.Invoke(new Action(() =>
			{
				if (show)
				{
					if (remoteUserWindow != null)
					{
						remoteUserWindow.Height = 95;
						remoteUserWindow.recordingGrid.Height = new GridLength(45, GridUnitType.Pixel);
						remoteUserWindow.recordDateTime.Text = DateTime.Now.ToString();
					}
				}
				else
				{
					if (remoteUserWindow != null)
					{
						remoteUserWindow.Height = 50;
						remoteUserWindow.recordingGrid.Height = new GridLength(0, GridUnitType.Pixel);
					}
				}

				if (remoteUserWindow != null)
				{
					Rect workArea1 = SystemParameters.WorkArea;
					remoteUserWindow.Left = workArea1.Right - remoteUserWindow.Width;
					remoteUserWindow.Top = workArea1.Bottom - remoteUserWindow.Height;
				}

			}));

		}

		/// <summary>
		/// Same single-instance pattern as ShowRemoteAccess: a window is created only when none
		/// exists, and hiding closes it and clears the field.
		/// </summary>
		private void ShowDeploymentWindow(string appName, bool show)
		{
			this.Dispatcher.Invoke(new Action(() =>
			{
				if (show)
				{
					if (deploymentWindow == null)
					{
						deploymentWindow = new DeploymentWindow();
						deploymentWindow.AppName.Text = appName.ToLower();
						Rect workArea1 = SystemParameters.WorkArea;
						deploymentWindow.Left = workArea1.Right - deploymentWindow.Width;
						deploymentWindow.Top = workArea1.Bottom - deploymentWindow.Height;
						deploymentWindow.Show();
					}
				}
				else
				{
					if (deploymentWindow != null)
					{
						deploymentWindow.Close();
						deploymentWindow = null;
					}
				}
			}));

		}
		/// <summary>
		/// Toggles: it creates and shows the window when the field is null and otherwise closes it
		/// and clears the field.
		/// </summary>
		private void ShowBlockScreenWindow(bool show)
		{
			this.Dispatcher.Invoke(new Action(() =>
			{
				if (blockscreenWindow == null)
				{
					blockscreenWindow = new BlockScreenWindow();
					blockscreenWindow.Show();
				}
				else
				{
					blockscreenWindow.Close();
					blockscreenWindow = null;
				}
			}));

		}

		/// <summary>
		/// Returns early when notifications are off or the tray icon is hidden. On Windows 7 or
		/// lower it builds one custom tray balloon. Otherwise it raises toasts, but only when
		/// OperationSystem is Windows10.
		/// </summary>
		private void TicketController_TicketChanges(object sender, EventArgs e)
		{			
			if (!GlobalData.Settings.ShowNotifications)
			{
				return;
			}
			if (GlobalData.HideTrayIcon)
			{
				return;
			}
			this.Dispatcher.Invoke(new Action(() =>
			{
				CheckDeviceTicketsResult result = sender as CheckDeviceTicketsResult;
				if (GlobalData.IsWindows7OrLower)
				{
				BalloonControl b = new BalloonControl();
				// The balloon gets one entry per changed ticket, per new comment and per new
				// ticket, and it is shown even if no entry was added.
				if (result.HasNewChanges)
				{

					foreach (VeryShortTaskItemDto ticket in result.NewChangedTickets)
					{
						BalloonEntryControl bentry = new BalloonEntryControl();
						bentry.TaskName.Text = ticket.Name;
						bentry.TaskChanges.Text = ticket.CurrentTaskState.ToString();
						b.balloonEntrys.Children.Add(bentry);
					}
				}
				if (result.HasNewComments)
				{
					foreach (VeryShortTaskItemDto newcommenT in result.NewCommentTickets)
					{
						BalloonEntryControl bentry = new BalloonEntryControl();
						bentry.TaskName.Text = newcommenT.Name;
						bentry.TaskChanges.Text = "new Comment";
						b.balloonEntrys.Children.Add(bentry);
					}
				}
				if (result.HasNewTickets)
				{
					foreach (VeryShortTaskItemDto vsitem in result.NewTickets)
					{
						// New tickets already present in the loaded list get no balloon entry.
						if (!Vm.IncrementalTicketList.Any(t => t.TaskId == vsitem.TaskId))
						{
							BalloonEntryControl bentry = new BalloonEntryControl();
							bentry.TaskName.Text = vsitem.Name;
							bentry.TaskChanges.Text = "new Ticket";
							b.balloonEntrys.Children.Add(bentry);
						}
					}
				}


				// The balloon closes after 20000 ms, that is 20 seconds.
				this.taskbaricon.ShowCustomBalloon(b, PopupAnimation.Slide, 20000);


				}
				else
				{

					if (result.HasNewChanges)
					{
						// Names are joined with ", " and the tail is trimmed. Example: "A, B, "
						// becomes "A, B," after Trim and then "A, B" after TrimEnd(',').
						string trackingNames = "";

						foreach (VeryShortTaskItemDto ticket in result.NewChangedTickets)
						{
							trackingNames = trackingNames + ticket.Name + ", ";
						}
						trackingNames = trackingNames.Trim();
						trackingNames = trackingNames.TrimEnd(',');

						if (GlobalData.OperationSystem == AgentOsType.Windows10)

						{
							// The count picks the singular or the plural wording of the message.
							if (result.NewChangedTickets.Count == 1)
							{
								GlobalData.CreateToast("welreTix.client", "Status Änderung", "Der Status des folgenden Tickets hat sich geändert:", trackingNames, "statechanged", null);
							}
							else
							{
								GlobalData.CreateToast("welreTix.client", "Status Änderung", "Der Status der folgenden Tickets hat sich geändert:", trackingNames, "statechanged", null);
							}

						}
					}
					if (result.HasNewComments)
					{
						// Each commented ticket gets its own toast, and its TaskId is passed
						// along.
						foreach (VeryShortTaskItemDto trackingItem in result.NewCommentTickets)
						{
							if (GlobalData.OperationSystem == AgentOsType.Windows10)
							{
								GlobalData.CreateToast("welreTix.client", "Neuer Kommentar", "Es gibt einen neuen Kommentar im folgenden Ticket:", trackingItem.Name, "newcomments", trackingItem.TaskId);
							}
						}
					}
					if (result.HasNewTickets)
					{
						string trackingNames = "";
						foreach (VeryShortTaskItemDto ticket in result.NewTickets)
						{
							trackingNames = trackingNames + ticket.Name + ", ";
						}
						trackingNames = trackingNames.Trim();
						trackingNames = trackingNames.TrimEnd(',');
						if (GlobalData.OperationSystem == AgentOsType.Windows10)
						{
							if (result.NewTickets.Count == 1)
							{
								GlobalData.CreateToast("welreTix.client", "Neues Ticket", "Sie haben ein neues Ticket:", trackingNames, "newTicket");
							}
							else
							{
								GlobalData.CreateToast("welreTix.client", "Neues Ticket", "Sie haben folgende neue Tickets:", trackingNames, "newTicket");
							}
							
						}
					}
				}
			}));
		}
		private async void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
		{
			try
			{
				// This waits 10 s for the display change to settle. It then hides the panel,
				// starts a fresh copy of the executable with the same arguments and ends this one.
				// Exceptions are swallowed.
				await System.Threading.Tasks.Task.Delay(10000);
				CloseMainWindowAnimation();
				// Skip(1) drops the executable path, which GetCommandLineArgs returns first, so
				// only the real arguments are passed again.
				System.Diagnostics.Process.Start(System.Environment.ProcessPath, System.Environment.GetCommandLineArgs().Skip(1));
				Application.Current.Shutdown();
			}
			catch (Exception ex)
			{

			}
		}
		/// <summary>
		/// Order matters: the tray icon is hidden first if configured, the view model's Init is
		/// awaited, blur needs the HWND that exists once loaded, and the window is hidden before it
		/// is sized and placed. A failure to add the message hook is swallowed.
		/// </summary>
		private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			GlobalData.logger.Info("GlobalData.HideTrayIcon: " + GlobalData.HideTrayIcon);

			if (GlobalData.HideTrayIcon)
			{
				this.taskbaricon.Visibility = Visibility.Collapsed;
			}

			await (this.DataContext as MainViewModel).Init();
			EnableBlur();
			this.Visibility = Visibility.Hidden;
			CalibrateMainWindow();

			try
			{
				WindowInteropHelper wih = new WindowInteropHelper(this);
				IntPtr windowHandle = wih.Handle;
				HwndSource source = HwndSource.FromHwnd(windowHandle);
				source.AddHook(new HwndSourceHook(WndProc));
			}
			catch { }
		}

		/// <summary>
		/// Returns zero and leaves handled false, so every message goes on to default processing.
		/// </summary>
		private static IntPtr WndProc(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			return System.IntPtr.Zero;
		}
		/// <summary>
		/// Reads AssignmentCode from HKLM\Software\ServiceClient on every click. If the
		/// ServiceClient key is missing the initial value is kept; if the key exists but has no
		/// string value, the as-cast yields null. Any code other than the initial value opens the
		/// assignment window instead of toggling the panel.
		/// </summary>
		private void Taskbaricon_TrayLeftMouseDown(object sender, RoutedEventArgs e)
		{
			string assignmentCode = "000000000000";

			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software", Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree).OpenSubKey("ServiceClient", RegistryKeyPermissionCheck.ReadSubTree);

			if (key != null)
			{
				try
				{
					assignmentCode = key.GetValue("AssignmentCode") as String;
				}
				catch (Exception ex)
				{
					GlobalData.logger.Error("GetAssignmentCodeFromLocalMachine: Ex = " + ex?.ToString());
				}
			}
			GlobalData.AssignmentCode = assignmentCode;
			ViewModelLocator.Current.Assignment.AssignmentCode = assignmentCode;
			if (GlobalData.AssignmentCode != "000000000000")
			{
				try
				{
					AssignmentWindow ass = new AssignmentWindow();
					ass.Show();
				}
				catch (Exception ex)
				{
					GlobalData.logger.Error("GlobalData.AssignmentCode: " + ex.Message);
				}
			}
			else
			{
				// With DisableMainWindow set, the click neither opens nor closes the panel.
				if(GlobalData.UiSettings != null && GlobalData.UiSettings.DisableMainWindow)
				{
					return;
				}
				if (GlobalData.MainWindowIsVisible)
				{
					CloseMainWindowAnimation();
				}
				else
				{
					// Besides sliding the panel open, this places CloseClientWin over the rest of
					// the primary screen. Example: a 1920-wide screen gives a 1525-wide window at
					// 0,0, leaving the 395-wide panel uncovered.
					OpenMainWindowAnimation();
					var screen = WinForms.Screen.PrimaryScreen;
					CloseClientWin = new CloseClientWindow();
					CloseClientWin.Height = screen.Bounds.Height;
					CloseClientWin.Width = screen.Bounds.Width - 395;
					CloseClientWin.Left = 0;
					CloseClientWin.Top = 0;
					CloseClientWin.Show();
				}
			}
		}

		/// <summary>
		/// Only opens the panel; it never closes it.
		/// </summary>
		internal void ShowMainWindow()
		{
			if (!GlobalData.MainWindowIsVisible)
			{
				OpenMainWindowAnimation();
			}
		}
		/// <summary>
		/// Does nothing if the ticket is not in the loaded list. Otherwise it scrolls the ticket
		/// into view and sets CommentOpenVis 400 ms later.
		/// </summary>
		internal async void ScrollAndOpenTask(Guid taskId)
		{
			galrinorTicketDto currentTicket = Vm.IncrementalTicketList.FirstOrDefault(t => t.TaskId == taskId);
			if (currentTicket == null) return;
			ticketList.ScrollIntoView(currentTicket);

			await System.Threading.Tasks.Task.Delay(400);
			currentTicket.CommentOpenVis = true;
		}
		/// <summary>
		/// Sets opacity to 0.8 and shrinks AnimationGrid to 90 over 0.3 s.
		/// Closemainwindow_Completed then hides the window and clears MainWindowIsVisible.
		/// </summary>
		private void CloseMainWindowAnimation()
		{
			this.Opacity = 0.8;
			DoubleAnimation slideAnimation = new DoubleAnimation();
			slideAnimation.To = 90;
			slideAnimation.Duration = TimeSpan.FromSeconds(0.3);
			slideAnimation.Completed += Closemainwindow_Completed;
			AnimationGrid.BeginAnimation(Grid.HeightProperty, slideAnimation);

		}
		/// <summary>
		/// The window is made visible first, and the grid grows to the window's ActualHeight over
		/// 0.3 s. MainWindowIsVisible becomes true only when Openmainwindow_Completed runs.
		/// </summary>
		private void OpenMainWindowAnimation()
		{
			this.Visibility = Visibility.Visible;
			Rect workArea1 = SystemParameters.WorkArea;

			DoubleAnimation slideAnimation = new DoubleAnimation();
			slideAnimation.To = this.ActualHeight;
			slideAnimation.Duration = TimeSpan.FromSeconds(0.3);
			slideAnimation.Completed += Openmainwindow_Completed;
			AnimationGrid.BeginAnimation(Grid.HeightProperty, slideAnimation);
		}

		/// <summary>
		/// Builds a Device task event with the current user name and the given subtype and
		/// reference ids, and returns the result of the REST client's AddDeviceEvent.
		/// </summary>
		private bool SendDeviceEvent(int type, Guid? eventReferenceId, Guid refTaskId)
		{
			TaskEventCreationModel taskEvent = new TaskEventCreationModel()
			{
				EventReferenceId = eventReferenceId,
				RefTaskId = refTaskId,
				UserName = GlobalData.CurrentUserName,
				TaskEventType = TaskEventType.Device,
				TaskEventSubType = type
			};
			return welreTixRestClient.Instance.AddDeviceEvent(taskEvent);
		}
		/// <summary>
		/// After the window is hidden its opacity fades from 1.0 to 0.8, so the next open starts
		/// from 0.8.
		/// </summary>
		private void Closemainwindow_Completed(object sender, EventArgs e)
		{
			this.Visibility = Visibility.Hidden;

			DoubleAnimation animation = new DoubleAnimation();
			animation.From = 1.0;
			animation.To = 0.8;
			animation.Duration = TimeSpan.FromSeconds(0.5);
			this.BeginAnimation(Grid.OpacityProperty, animation);

			GlobalData.MainWindowIsVisible = false;
		}

		/// <summary>
		/// Fades opacity from 0.8 back to 1.0 over 0.5 s and marks the panel visible.
		/// </summary>
		private void Openmainwindow_Completed(object sender, EventArgs e)
		{
			DoubleAnimation animation = new DoubleAnimation();
			animation.From = 0.8;
			animation.To = 1.0;
			animation.Duration = TimeSpan.FromSeconds(0.5);
			this.BeginAnimation(Grid.OpacityProperty, animation);
			GlobalData.MainWindowIsVisible = true;
		}

		/// <summary>
		/// Makes the panel 395 wide and as tall as the work area, flush with its right and bottom
		/// edges. M11 is the device scale, so screen pixels divided by it give device-independent
		/// units. Example: 2880 px at scale 1.5 is 1920 units; with a work area 1860 wide, Left is
		/// 1465 and is then moved by 60 to 1525. Any exception is swallowed.
		/// </summary>
		private void CalibrateMainWindow()
		{
			try
			{
				Rect workArea1 = SystemParameters.WorkArea;
				WinForms.Screen screen = WinForms.Screen.PrimaryScreen;
				DEVMODE vDevMode = new DEVMODE();
				vDevMode.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
				Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
				var dpiX = m.M11;
				var dpiY = m.M22;
				this.Height = workArea1.Height;
				this.Width = 395;


				this.Left = workArea1.Width - (395);
				if ((screen.Bounds.Width / dpiX) > workArea1.Width)
				{
					var test = (screen.Bounds.Width / dpiX) - workArea1.Width;
					this.Left = this.Left + test;
				}

				this.Top = workArea1.Bottom - this.Height;
				this.Padding = new Thickness(0);
				this.Margin = new Thickness(0);
				this.BorderThickness = new Thickness(0);
			}
			catch (Exception ex)
			{
			}
		}

		private void DeviceQR_Click(object sender, RoutedEventArgs e)
		{
			// Runs the view model's ShowPatchNotesCommand with this window as the parameter.
			Vm.ShowPatchNotesCommand.Execute(this);
		}

		private void Diagnose_Click(object sender, RoutedEventArgs e)
		{
			// Starts whatever GlobalData.DiagnosticsPath names through Process.Start.
			System.Diagnostics.Process.Start(GlobalData.DiagnosticsPath);
		}

		private void Beenden_Click(object sender, RoutedEventArgs e)
		{
			Application.Current.Shutdown();
		}

		/// <summary>
		/// Loading triggers only when the offset equals ScrollableHeight exactly, which includes a
		/// list too short to scroll, where both are 0. The handler waits in 200 ms steps while a
		/// load is still running, runs LoadMoreItemsCommand, and releases the lock as soon as
		/// Execute returns.
		/// </summary>
		private async void ListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			if (!listViewLoaded) return;

			var item = e.Source as ListView;
			var itemcount = item.Items.Count;
			var scroll = e.OriginalSource as ScrollViewer;

			if (scroll.VerticalOffset == scroll.ScrollableHeight)
			{
				ISupportIncrementalLoading collection = (object)(e.Source as ListView).ItemsSource as ISupportIncrementalLoading;
				if (collection.HasMoreItems && !IncrementalLock)
				{
					IncrementalLock = true;
					while (collection.IsLoadingIncrementally)
					{
						await System.Threading.Tasks.Task.Delay(200);
					}
					var command = collection.LoadMoreItemsCommand;
					if (command != null && command.CanExecute(null))
					{
						command.Execute(null);
					}
					IncrementalLock = false;
				}
			}
		}

		/// <summary>
		/// Runs the same end-of-list check once at load, so a list that does not fill the view
		/// still asks for more items. This relies on the ListView's first visual child being a
		/// Decorator whose Child is the ScrollViewer.
		/// </summary>
		private async void ListView_Loaded(object sender, RoutedEventArgs e)
		{
			listViewLoaded = true;
			var item2 = sender as ListView;
			var itemcount2 = item2.Items.Count;

			var child = VisualTreeHelper.GetChild((DependencyObject)sender, 0);
			var scroll = (ScrollViewer)((Decorator)child).Child;

			if (scroll.VerticalOffset == scroll.ScrollableHeight)
			{
				ISupportIncrementalLoading collection = (object)(e.Source as ListView).ItemsSource as ISupportIncrementalLoading;
				if (collection.HasMoreItems && !IncrementalLock)
				{
					IncrementalLock = true;
					while (collection.IsLoadingIncrementally)
					{
						await System.Threading.Tasks.Task.Delay(200);
					}
					var command = collection.LoadMoreItemsCommand;
					if (command != null && command.CanExecute(null))
					{
						command.Execute(null);
					}
					IncrementalLock = false;
				}
			}
		}

		/// <summary>
		/// CloseClientWin is closed but its property is not cleared, and the panel then slides
		/// closed.
		/// </summary>
		private void Min_Button_Click(object sender, RoutedEventArgs e)
		{
			if (CloseClientWin != null)
			{
				CloseClientWin.Close();
			}
			CloseMainWindowAnimation();
		}

		/// <summary>
		/// A mouse press on this element closes the panel.
		/// </summary>
		private void CloseClientRect_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			CloseMainWindowAnimation();
		}

		private void intelTDT_Click(object sender, RoutedEventArgs e)
		{
			// Each click opens a new window; no existing instance is reused.
			SelfProtectingDeviceWindow window = new SelfProtectingDeviceWindow();
			window.Show();
		}

		private void Assignment_Click(object sender, RoutedEventArgs e)
		{

			// Opens a new assignment window on every click, whatever assignment code is stored.
			AssignmentWindow window = new AssignmentWindow();
			window.Show();
		}
	}
}
