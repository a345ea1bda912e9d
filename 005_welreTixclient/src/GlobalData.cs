/*
 * Holds process-wide client state in one static class and offers helpers around it: file paths,
 * settings and filter persistence as XML, environment detection, colour parsing, QR image creation
 * and Windows toast notifications. InitGlobalData is the entry point; it fills the paths, loads
 * settings and filters, detects admin rights and the OS, and on Windows 10 or later sets highlight
 * brushes and registers the notification activator. Many members depend on that order: the
 * settings helpers need the settings path, the remove helpers act only once OperationSystem is
 * Windows10, and error paths log through logger, which must be assigned first.
 */
using H.NotifyIcon;
using welreTix.client.Helper;
using welreTix.client.Models;
using welreTix.client.ServiceModels;
using welreTix.client.ViewModel;
using welreTix.client.Win10SDK;
using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Xml.Serialization;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using ZXing.Windows.Compatibility;
using System.Collections.Concurrent;
using System.Threading;
using Color = System.Windows.Media.Color;

namespace welreTix.client
{
	public static class GlobalData
	{
#pragma warning disable SA1310 // Field names should not contain underscore
		/// <summary>
		/// Index passed to GetSystemMetrics in InitGlobalData; IsTabledMode becomes true whenever
		/// the returned metric is nonzero.
		/// </summary>
		private const int SM_CONVERTIBLESLATEMODE = 0x2003;
#pragma warning restore SA1310 // Field names should not contain underscore
		/// <summary>
		/// Used as the application user model ID when the toast COM server is registered in
		/// RegisterAppForNotificationSupport.
		/// </summary>
		private const string APP_ID = "dorlenix.zalriZa.client";

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern int GetSystemMetrics(int nIndex);

		public static bool IsArmArchitecture { get; set; }

		public static List<string> AlternativeIps { get; set; }

		public static event EventHandler IPChanged;

		public static bool CustomizingHeaderOnTop { get; set; }

		public static event EventHandler CloseClientEvent;
		/// <summary>
		/// Raises CloseClientEvent with a null sender; nothing happens when no handler is attached.
		/// </summary>
		public static void CallCloseClientEvent()
		{
			CloseClientEvent?.Invoke(null, new EventArgs());
		}

		public static event EventHandler ShutdownClientEvent;
		/// <summary>
		/// Same as CallCloseClientEvent, but for ShutdownClientEvent.
		/// </summary>
		public static void CallShutdownClientEvent()
		{
			ShutdownClientEvent?.Invoke(null, new EventArgs());
		}

		public static string LOCAL_QR_IMAGE_FILE { get; set; }
		/// <summary>
		/// Private because only SaveSettings and LoadSettings use it; InitGlobalData sets it to
		/// Settings.xml under the common application data folder.
		/// </summary>
		private static string LOCAL_SETTINGS_REPOSITORY_FILE { get; set; }
		public static string LOCAL_FILTERS_REPOSITORY_FILE { get; set; }
		public static string LOCAL_CUSTOMIZING_FILE { get; set; }
		public static string LOCAL_APPS_FILE { get; set; }
		public static string LOCAL_UISETTINGS_FILE { get; set; }
		public static string LOCAL_AGB_FILE { get; set; }
		public static string LOCAL_REMOTECLIENT_EXE { get; set; }
		public static string LOCAL_FRAMEWORKLAUNCHER_EXE { get; set; }

		/// <summary>
		/// Filled by LoadFilters with every CurrentTaskState value, in enum order.
		/// </summary>
		public static List<CurrentTaskState> TaskStatesFilters { get; set; }
		public static List<FilterCurrentTaskState> TaskStatesFiltersData { get; set; }
		public static bool OrderTicketsDescending { get; set; }

		public static Logger logger { get; set; }

		public static ClientSettings Settings { get; set; }
		public static AgbDataDto CurrentAGB { get; set; }
		public static bool MainWindowIsVisible { get; set; }
		public static bool AGBsAccepted { get; set; }

		public static bool IsTabledMode { get; set; }

		public static bool WindowsHello { get; set; }
		public static bool HideTrayIcon { get; set; }

		public static Guid DeviceId { get; set; }
		public static Guid MandantId { get; set; }
		public static Guid ResellerId { get; set; }
		public static Guid CustomerId { get; set; }
		public static Guid CustomerGroupId { get; set; }
		public static string AssignmentCode { get; set; }

		public static string CurrentUserId { get; set; }
		public static string CurrentUserName { get; set; }
		public static string CurrentPcName { get; set; }
		public static bool FaceDetectionActiveNoCamera { get; set; }

		public static ResourceDictionary MyResourceDictionary { get; set; }

		public static DateTimeOffset LastCheckForChanges { get; set; }
		public static DateTimeOffset LastEventLookup { get; set; }

		public static TimeSpan ServerTimeDifference { get; set; }

		public static string DiagnosticsPath { get; set; }

		public static AgentOsType? OperationSystem { get; set; }

		public static AgentRuntimeType RuntimeType { get; set; }

		public static ClientUiSettings UiSettings { get; set; }

		public static bool? SetGateway = null;

		/// <summary>
		/// Runs from InitGlobalData after LoadSettings. OperationSystem stays null on a platform
		/// that is none of Linux, macOS or Windows. RuntimeType follows the operating system's
		/// bitness, not the process's, so a 32-bit process on 64-bit Windows still gets x64.
		/// </summary>
		private static void SetSystemData()
		{
			// Setting the current OS and RuntimeType of the device
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				OperationSystem = AgentOsType.Linux;
			}
			else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
			{
				OperationSystem = AgentOsType.MacOS;
			}
			else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				if (IsWindows10())
				{
					OperationSystem = AgentOsType.Windows10;
				}
				else
				{
					OperationSystem = AgentOsType.Windows;
				}
			}

			// Overwritten by one of the two branches below, so None never survives this method.
			RuntimeType = AgentRuntimeType.None;
			if (Environment.Is64BitOperatingSystem)
			{
				RuntimeType = AgentRuntimeType.x64;
			}
			else
			{
				RuntimeType = AgentRuntimeType.x86;
			} 
		}

		/// <summary>
		/// Asks WMI for the OS caption. Captions naming Windows 10 and Windows 11 both count as
		/// true, so AgentOsType.Windows10 covers both.
		/// </summary>
		private static bool IsWindows10()
		{
			try
			{
				string windowsVersion = string.Empty;

				using (var searcher = new ManagementObjectSearcher("SELECT Caption, Version FROM Win32_OperatingSystem"))
				{
					using (var result = searcher.Get())
					{
						var os = result.OfType<ManagementObject>().FirstOrDefault();
						// A missing result yields "Unknown". Any caption without "Windows 10" or
						// "Windows 11", and any exception, ends in false.
						windowsVersion = os?.GetPropertyValue("Caption").ToString() ?? "Unknown";
				}
				}

				// A caption such as "Microsoft Windows 11 Pro" matches; the "Unknown" fallback
				// from an empty query does not.
				if (windowsVersion.Contains("Windows 10") || windowsVersion.Contains("Windows 11"))
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				// logger must already be assigned, or this catch block itself throws.
				logger.Error("IsWindows10: " + ex);
			}

			return false;
		}

		public static bool IsRunningAsAdmin { get; set; }
		/// <summary>
		/// Returns false both when the user is not in the Administrators role and when any step
		/// throws.
		/// </summary>
		public static bool IsAdministrator()
		{
			bool isAdmin = false;
			try
			{
				WindowsIdentity user = WindowsIdentity.GetCurrent();
				if (user != null)
				{
					WindowsPrincipal principal = new WindowsPrincipal(user);
					isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
				}
			}
			catch (Exception)
			{ }

			return isAdmin;
		}

		/// <summary>
		/// Overwrites the settings file with the current Settings. Returns false on any exception,
		/// for instance when the ServiceSecurity folder does not exist.
		/// </summary>
		public static bool SaveSettings()
		{
			try
			{
				XmlSerializer rawSerializer = new XmlSerializer(typeof(ClientSettings));
				StreamWriter rawWriteStream = new StreamWriter(LOCAL_SETTINGS_REPOSITORY_FILE);
				rawSerializer.Serialize(rawWriteStream, Settings);
				rawWriteStream.Close();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Starts from built-in defaults and replaces them wholesale when the file exists; values
		/// missing from the XML then come from ClientSettings' own initialisers, not from the
		/// defaults set here. A read or parse error is logged at Info level.
		/// </summary>
		public static void LoadSettings()
		{
			logger.Info("Load Settings start.");
			Settings = new ClientSettings();
			Settings.AreRemoteServicesActive = false;
			Settings.IsRemoteActive = false;
			Settings.ShowNotifications = false;
			Settings.OrderTicketsDescending = true;
			Settings.WindowsHello = false;
			Settings.DetectionCameraIndex = 0;
			Settings.DetectionInterval = 8;
			Settings.DetectionActive = false;

			try
			{
				if (File.Exists(LOCAL_SETTINGS_REPOSITORY_FILE))
				{
					XmlSerializer rawSerializer = new XmlSerializer(typeof(ClientSettings));
					using (StreamReader rawReadStream = new StreamReader(LOCAL_SETTINGS_REPOSITORY_FILE))
					{
						// Assigned only after deserialization succeeds, so a failure leaves the
						// defaults above in place.
						Settings = (ClientSettings)rawSerializer.Deserialize(rawReadStream);
					}
					logger.Info($"Load Settings end. Notifications: {Settings.ShowNotifications}, IsRemoteActiv: {Settings.IsRemoteActive}, AreRemoteServicesActive: {Settings.AreRemoteServicesActive}");
				}
			}
			catch (Exception ex)
			{
				logger.Info("Load Settings ERROR: " + ex);
			}
		}

		/// <summary>
		/// Builds a comparison hash: a fixed salt followed by each parameter's string form, hashed
		/// with SHA-512 over UTF-8 and returned as uppercase hex. Parameters are joined with no
		/// separator, so ("ab", "c") and ("a", "bc") give the same hash, and the order of
		/// parameters matters.
		/// </summary>
		public static string GetSha512CompareString(params object[] parameters)
		{
			string valueString = "<COMPARE_SALT>";

			foreach (var value in parameters)
			{
				// Nulls add nothing, so a null parameter hashes the same as an empty string or an
				// omitted one.
				if (value == null)
				{
					valueString += string.Empty;
				}
				else if (value is Guid?)
				{
					var nullableGuidValue = value as Guid?;
					valueString += nullableGuidValue.HasValue ? nullableGuidValue.Value.ToString() : string.Empty;
				}
				else if (value is Guid)
				{
					var GuidValue = (Guid)value;
					valueString += GuidValue.ToString();
				}
				else
				{
					valueString += value.ToString();
				}
			}
			SHA512CryptoServiceProvider sha = new SHA512CryptoServiceProvider();
			byte[] shaResult = sha.ComputeHash(Encoding.UTF8.GetBytes(valueString));
			// BitConverter yields pairs like "0A-1F-..."; dropping the hyphens leaves 64 bytes
			// times 2 = 128 characters.
			return BitConverter.ToString(shaResult).Replace("-","");
		}

		/// <summary>
		/// Writes TaskStatesFiltersData to the filters file; logs and returns false on any
		/// exception.
		/// </summary>
		public static bool SaveFilters()
		{
			try
			{
				XmlSerializer rawSerializer = new XmlSerializer(typeof(List<FilterCurrentTaskState>));
				StreamWriter rawWriteStream = new StreamWriter(LOCAL_FILTERS_REPOSITORY_FILE);
				rawSerializer.Serialize(rawWriteStream, TaskStatesFiltersData);
				rawWriteStream.Close();
				rawWriteStream.Dispose();
				return true;
			}
			catch (Exception ex)
			{
				logger.Error($"SaveFilters: {ex}");
				return false;
			}
		}

		/// <summary>
		/// Does not read the file SaveFilters writes; it rebuilds the list from the enum, so each
		/// state gets exactly one entry, and every entry ends with ShowState true whichever branch
		/// it takes.
		/// </summary>
		public static void LoadFilters()
		{
			// alle CurrentTaskState-Werten als Filter anlegen
			try
			{
				TaskStatesFilters = Enum.GetValues(typeof(CurrentTaskState)).Cast<CurrentTaskState>().ToList();

				// alle Filterdaten zurückgestzen
				TaskStatesFiltersData = new List<FilterCurrentTaskState>();
				foreach (var stateFilter in TaskStatesFilters)
				{
					var filter = new FilterCurrentTaskState();
					filter.TaskState = stateFilter;
					if (stateFilter == CurrentTaskState.Closed || stateFilter == CurrentTaskState.Stopped)
					{
						filter.ShowState = true;
					}
					else
					{
						filter.ShowState = true;
					}

					TaskStatesFiltersData.Add(filter);
				}
			}
			catch (Exception ex)
			{
				logger.Error($"Load Filters: {ex}");
			}
		}

		/// <summary>
		/// Stores the parsed brush under res_key in both MyResourceDictionary and the application
		/// resources, as two separate brush instances. An unparsable colour becomes white rather
		/// than an error, since ParseColor catches its own exceptions; this catch covers failures
		/// such as a null MyResourceDictionary or no current Application.
		/// </summary>
		public static void SetResource(string res_key, string res_color)
		{
			try
			{
				MyResourceDictionary[res_key] = new SolidColorBrush(ParseColor(res_color));
				Application.Current.Resources[res_key] = new SolidColorBrush(ParseColor(res_color));
			}
			catch (Exception ex)
			{
				logger.Error($"Parse Color: {ex}");
			}
		}

		/// <summary>
		/// Must run once at startup before other members are used, and after logger is set, because
		/// LoadSettings and IsWindows10 log through it. Paths are assigned before LoadSettings
		/// because it reads the settings path, and SetSystemData runs before the Windows 10 check
		/// that uses its result.
		/// </summary>
		public static void InitGlobalData()
		{
			IsArmArchitecture = IsARMArchitecture();
			Int32 status = GetSystemMetrics(SM_CONVERTIBLESLATEMODE);
			IsTabledMode = (status != 0);

			MyResourceDictionary = new ResourceDictionary();
			MyResourceDictionary.Source = new Uri("GlobalAppDictionary.xaml", UriKind.Relative);

			LOCAL_SETTINGS_REPOSITORY_FILE = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ServiceSecurity\Settings.xml";
			LOCAL_FILTERS_REPOSITORY_FILE = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ServiceSecurity\Filters.xml";
			LOCAL_CUSTOMIZING_FILE = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ServiceSecurity\Customizing.json";
			LOCAL_APPS_FILE = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ServiceSecurity\SavedLocalApps.json";
			LOCAL_UISETTINGS_FILE = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ServiceSecurity\UiSettings.json";
			LOCAL_AGB_FILE = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ServiceSecurity\AGB.xml";

			UiSettings = new ClientUiSettings();

			CurrentUserId = WindowsIdentity.GetCurrent().User.Value;
			CurrentUserName = (Environment.UserDomainName != null ? (Environment.UserDomainName + @"\") : string.Empty) + Environment.UserName;

			LastCheckForChanges = DateTimeOffset.Now;
			LastEventLookup = DateTimeOffset.Now;

			AGBsAccepted = RegistryHelper.CheckRegistryIfAGBsAccepted();

			DiagnosticsPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\WELRETIX\\diagnostics\\welreTix.diagnostics.exe";
			LOCAL_REMOTECLIENT_EXE = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\ServiceSecurity\\welreTix.remote_client.exe";
			LOCAL_FRAMEWORKLAUNCHER_EXE = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\WELRETIX\\client\\framework_launcher\\welreTix.client_FrameWorkLauncher.exe";
			LOCAL_QR_IMAGE_FILE = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\WELRETIX\\worker\\QR\\welreTix_deviceQR.png";

			LoadSettings();
			LoadFilters();

			IsRunningAsAdmin = IsAdministrator();
			SetSystemData();

			// True for Windows 10 and Windows 11 captions alike, as decided in IsWindows10.
			if (OperationSystem == AgentOsType.Windows10)
			{
				// The transparent variant is the glass colour at 10 % opacity; the solid brush
				// below is a separate instance at full opacity.
				var grayBrush = new SolidColorBrush(SystemParameters.WindowGlassColor);
				grayBrush.Opacity = 0.1;
				Application.Current.Resources["MainHighlightColor"] = new SolidColorBrush(SystemParameters.WindowGlassColor); 
				Application.Current.Resources["MainHighlightColorTransparent"] = grayBrush; 
				RegisterAppForNotificationSupport();
			}
		}

		/// <summary>
		/// Encodes the string as a 500 by 500 QR code and returns a frozen BitmapImage, or logs and
		/// returns null on any failure.
		/// </summary>
		public static BitmapImage CreateQRbitmap(string qrCodeString)
		{
			try
			{

				QrCodeEncodingOptions options = new QrCodeEncodingOptions
				{
					DisableECI = true,
					CharacterSet = "UTF-8",
					Width = 500,
					Height = 500,
				};
				var writer = new BarcodeWriter();
				writer.Format = BarcodeFormat.QR_CODE;
				writer.Options = options;
				// The payload is the JSON form of the string, not the raw text, so quotes and
				// escapes become part of the code: abc is encoded as "abc" including the quote
				// marks.
				var qrImage = Newtonsoft.Json.JsonConvert.SerializeObject(qrCodeString);
				var result = writer.Write(qrImage);
				return ToBitmapImage(result);
			}
			catch (Exception ex)
			{
				logger.Error($"CreateQR: {ex}");
				return null;
			}
		}

		/// <summary>
		/// Returns null when the conversion or the cast to BitmapImage throws.
		/// </summary>
		private static BitmapImage Bitmap2BitmapImage(Bitmap bitmap)
		{
			IntPtr hBitmap = bitmap.GetHbitmap();
			try
			{
				return (BitmapImage)Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
			}
			catch
			{ }

			return null;
		}

		/// <summary>
		/// Round-trips the bitmap through PNG in memory. CacheOption OnLoad makes EndInit read the
		/// whole stream, so the image stays valid after the using block disposes it, and Freeze
		/// lets other threads use it.
		/// </summary>
		public static BitmapImage ToBitmapImage(this Bitmap bitmap)
		{
			using (var memory = new MemoryStream())
			{
				bitmap.Save(memory, ImageFormat.Png);
				memory.Position = 0;
				var bitmapImage = new BitmapImage();
				bitmapImage.BeginInit();
				bitmapImage.StreamSource = memory;
				bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
				bitmapImage.EndInit();
				bitmapImage.Freeze();

				return bitmapImage;
			}
		}


		/// <summary>
		/// Accepts "#AARRGGBB" or "#RRGGBB" after every '#' is removed. Eight characters are read
		/// as alpha, red, green, blue; any other length reads only the first six as RGB with full
		/// alpha. So "#80FF0000" gives a=128, r=255, g=0, b=0, and "#00FF00" gives opaque green.
		/// Null, fewer than six characters or non-hex digits return White.
		/// </summary>
		public static Color ParseColor(string colorStr)
		{
			Color color = Colors.White;
			try
			{
				colorStr = colorStr.Replace("#", string.Empty);
				if (colorStr.Length == 8)
				{
					byte a = byte.Parse(colorStr.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
					byte r = byte.Parse(colorStr.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
					byte g = byte.Parse(colorStr.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
					byte b = byte.Parse(colorStr.Substring(6, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
					color = Color.FromArgb(a, r, g, b);
				}
				else
				{
					byte r = (byte)Convert.ToUInt32(colorStr.Substring(0, 2), 16);
					byte g = (byte)Convert.ToUInt32(colorStr.Substring(2, 2), 16);
					byte b = (byte)Convert.ToUInt32(colorStr.Substring(4, 2), 16);
					color = Color.FromArgb(0xff, r, g, b);
				}
			}
			catch (Exception)
			{
				return Colors.White;
			}
			return color;
		}

		/// <summary>
		/// Checks the architecture of the running process, counting both 32-bit and 64-bit ARM.
		/// </summary>
		private static bool IsARMArchitecture()
		{
			return (RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.Arm) || 
				(RuntimeInformation.ProcessArchitecture == System.Runtime.InteropServices.Architecture.Arm64);
		}

		/// <summary>
		/// Registers MyNotificationActivator under APP_ID so toast activations are routed to it;
		/// InitGlobalData calls this only when OperationSystem is Windows10.
		/// </summary>
		private static void RegisterAppForNotificationSupport()
		{
			// Register COM server and activator type
			DesktopNotificationManagerCompat.RegisterAumidAndComServer<MyNotificationActivator>(APP_ID);
			DesktopNotificationManagerCompat.RegisterActivator<MyNotificationActivator>();
		}

		/// <summary>
		/// Folds major and minor into one number: version 6.1 gives 6 + 1/10.0 = 6.1, which counts
		/// as Windows 7 or lower, while 6.2 gives 6.2 and does not.
		/// </summary>
		public static Boolean IsWindows7OrLower => (((Environment.OSVersion.Version.Major) + (Environment.OSVersion.Version.Minor / 10.0)) <= 6.1);
		
		public static CancellationTokenSource CancelationsToken { get; internal set; }
		/// <summary>
		/// Thread-safe queue for task events shared across threads; TasksIds beside it is a plain
		/// List.
		/// </summary>
		public static ConcurrentQueue<TaskEventDto> TaskEvents= new ConcurrentQueue<TaskEventDto>();
		public static List<Guid> TasksIds = new List<Guid>();

		public static Helper.RemoteStreamHelper.ConnectionMediator Connection { get; set; } = new Helper.RemoteStreamHelper.ConnectionMediator(CancellationToken.None, 80);
		public static EnviromentSate CurrentEnviroment { get; set; } = EnviromentSate.Preview;
		public static string ClientInitGroup = "zalriZa.Clientinit";
		public static string ClientUpdateGroup = "zalriZa.ClientUpdate";
		public static bool IsGatewayActivated = false;


		/// <summary>
		/// Shows a toast whose first line is subject, followed by a group showing body, then
		/// shortline, then an empty line. Launch carries the task ID so activation can recover it.
		/// Returns without showing anything when the notification bridge is not configured, and
		/// swallows every exception.
		/// </summary>
		public static void CreateToast(string header, string subject, string body, string shortline, string tag = null, Guid? refTaskID = default(Guid?), string group = null)
		{
			if (!DesktopNotificationManagerCompat.IsBridgeConfigured())
			{
				return;
			}
			try
			{
				var visual = new ToastVisual()
				{
					BindingGeneric = new ToastBindingGeneric()
					{
						Children =
						{
							new AdaptiveText()
							{
								Text = subject
							},

							CreateGroupLeft(body, shortline, "")
						},
						AppLogoOverride = new ToastGenericAppLogo()
						{
							HintCrop = ToastGenericAppLogoCrop.Default,
							Source = new Uri(Path.GetFullPath(@"galriNor_client.png")).AbsoluteUri
						}
					}
				};

				var content = new ToastContent()
				{
					Visual = visual,
					ActivationType = ToastActivationType.Foreground,
					Scenario = ToastScenario.Default,
					Launch = refTaskID.HasValue ? refTaskID.Value.ToString() : ""
				};

				var doc = new Windows.Data.Xml.Dom.XmlDocument();
				doc.LoadXml(content.GetContent());
				var toast = new Windows.UI.Notifications.ToastNotification(doc);

				if (!string.IsNullOrWhiteSpace(tag))
				{
					toast.Tag = tag;
				}

				if (!string.IsNullOrWhiteSpace(group))
				{
					toast.Group = group;
				}

				// A task ID takes priority over the group argument, so all toasts for one task
				// share one group.
				if (refTaskID != null)
				{
					toast.Group = refTaskID.ToString();
				}

				try
				{
					// Removes any earlier toast with the same tag and group, so a new toast
					// replaces rather than stacks; a failure here does not prevent Show.
					DesktopNotificationManagerCompat.History.Remove(toast.Tag, toast.Group);
				}
				catch (Exception)
				{
				}

				DesktopNotificationManagerCompat.CreateToastNotifier().Show(toast);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Like CreateToast, but shows only the subject line and uses the Alarm scenario.
		/// </summary>
		public static void CreateShortToast(string header, string subject, string body, string shortline, string tag = null, Guid? refTaskID = default(Guid?), string group = null)
		{
			if (!DesktopNotificationManagerCompat.IsBridgeConfigured())
			{
				return;
			}
			try
			{
				var visual = new ToastVisual()
				{
					BindingGeneric = new ToastBindingGeneric()
					{
						Children =
						{
							new AdaptiveText()
							{
								Text = subject
							}
						},
						AppLogoOverride = new ToastGenericAppLogo()
						{
							HintCrop = ToastGenericAppLogoCrop.Default,
							Source = new Uri(Path.GetFullPath(@"galriNor_client.png")).AbsoluteUri
						}
					}
				};

				var content = new ToastContent()
				{
					Visual = visual,
					ActivationType = ToastActivationType.Foreground,
					Scenario = ToastScenario.Alarm,
					Launch = refTaskID.HasValue ? refTaskID.Value.ToString() : ""
				};

				var doc = new Windows.Data.Xml.Dom.XmlDocument();
				doc.LoadXml(content.GetContent());
				var toast = new Windows.UI.Notifications.ToastNotification(doc);

				if (!string.IsNullOrWhiteSpace(tag))
				{
					toast.Tag = tag;
				}

				if (!string.IsNullOrWhiteSpace(group))
				{
					toast.Group = group;
				}

				if (refTaskID != null)
				{
					toast.Group = refTaskID.ToString();
				}

				try
				{
					DesktopNotificationManagerCompat.History.Remove(toast.Tag, toast.Group);
				}
				catch (Exception)
				{
				}

				DesktopNotificationManagerCompat.CreateToastNotifier().Show(toast);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// RemoveTag
		/// </summary>
		/// <param name="tag">String tag.</param>
		/// <param name="group">Group group.</param>
		public static void RemoveTag(string tag, string group)
		{
			// OperationSystem is null until InitGlobalData runs, so this returns early before then
			// and on any OS other than Windows 10 or 11.
			if (OperationSystem != AgentOsType.Windows10)
			{
				return;
			}
			try
			{
				// Remove the notification(s) with the tag and group assigned
				DesktopNotificationManagerCompat.History.Remove(tag, group);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// RemoveTag
		/// </summary>
		/// <param name="tag">String tag.</param>
		public static void RemoveTag(string tag)
		{
			// Same Windows10 guard as the two-argument overload; removes by tag alone.
			if (OperationSystem != AgentOsType.Windows10)
			{
				return;
			}
			try
			{
				// Remove the notification with the tag assigned
				DesktopNotificationManagerCompat.History.Remove(tag);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// RemoveGroup
		/// </summary>
		/// <param name="group">String group.</param>
		public static void RemoveGroup(string group)
		{
			// Same Windows10 guard; removes every toast in the group at once.
			if (OperationSystem != AgentOsType.Windows10)
			{
				return;
			}
			try
			{
				// Remove group with assigned notifications
				DesktopNotificationManagerCompat.History.RemoveGroup(group);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Builds one subgroup of three stacked texts: from in Base style, subject wrapped to at
		/// most four lines in subtle body style, and body in subtle caption style. CreateToast
		/// passes body, shortline and an empty string into these three slots.
		/// </summary>
		private static AdaptiveGroup CreateGroupLeft(string from, string subject, string body)
		{
			return new AdaptiveGroup()
			{
				Children =
				{
					new AdaptiveSubgroup()
					{
						Children =
						{
							new AdaptiveText()
							{
								Text = from,
								HintStyle = AdaptiveTextStyle.Base,
								HintWrap = true
							},

							new AdaptiveText()
							{
								Text = subject,
								HintWrap = true,
								HintMaxLines = 4, 
								HintStyle = AdaptiveTextStyle.BodySubtle
							},

							new AdaptiveText()
							{
								Text = body,
								HintStyle = AdaptiveTextStyle.CaptionSubtle
							}
						}
					}
				}
			};
		}
	}
}
