/*
 * Runs one Intel AMT management action against a target machine and records the outcome. The first
 * three arguments are the user, the password and the target, and they are used to build the shared
 * HLApiController. When the controller reports ready, the optional fourth argument picks the
 * operation and the remaining arguments feed it. Every run appends "action: result" to
 * amtResult.txt under the common application data folder. The exit code becomes 0 only when the
 * result text is exactly "SUCCESS".
 */
using Intel.Manageability.BootControl;
using welreTix.amtnew;
using System;
using System.IO;
using System.Threading.Tasks;

namespace welreTix.amt
{
	class Program
	{
		/// <summary>
		/// Static so that RedirectionController reaches the same connected client through
		/// Program._HLApiClient; it must be assigned before any redirection call uses it.
		/// </summary>
		public static HLApiController _HLApiClient;

		static async Task Main(string[] args)
		{
		    string returnString = string.Empty;
			// Starts as failure; only an exact "SUCCESS" result later turns it into 0.
			int returnCode = 1;
			string amtaction = string.Empty;
			WSManController _WSManClient = null;

			try
			{
				if (args.Length >= 0)
				{
					string user = args[0];
					string pass = args[1];

					_HLApiClient = new HLApiController(args[2], user, pass);

					if (_HLApiClient != null && _HLApiClient.isReady)
					{
						// With just three arguments the action is "default", which records
						// SUCCESS, so a bare connection check exits 0 when the client is ready.
						amtaction = args.Length > 3 ? args[3] : "default";

						switch (amtaction)
						{
							case "UpdateAdmin":
								// With fewer than six arguments nothing runs, returnString stays
								// empty and the exit code stays 1.
								if (args.Length >= 6)
								{
									string oldP = args[4];
									string newP = args[5];

									returnString = _HLApiClient.UpdateAdminAccount(oldP, newP);
								}
								break;
							case "SetNetworkSettings":
							// Both action names go to the same KVM default-port call.
							case "SetDefaultPort":
								returnString = _HLApiClient.SetKvmDefaultPort();
								break;
							case "AlarmClock":
								// args[4] is parsed using the current culture's date format; a
								// missing or unparsable value throws and is caught below.
								DateTime alarmTime = Convert.ToDateTime(args[4]);
								returnString = _HLApiClient.SetAlarmClock(alarmTime, 1);
								break;
							case "DeleteAlarmClocks":
								returnString = _HLApiClient.DeleteAllAlarmClocks();
								break;
							case "PowerState":
								// Enum.Parse needs an exact, case-sensitive PowerState member
								// name; an unknown name throws.
								PowerState newState = (PowerState)Enum.Parse(typeof(PowerState),args[4]);
								returnString = _HLApiClient.ChangeSystemPowerState(newState);
								break;
							case "SetNextBootSource":
								// The boot source is fixed here rather than read from the
								// arguments.
								BootSource bootSource = new BootSource(BootSourceEnum.PrimaryRemovableMediaDrive, 2);
								returnString = _HLApiClient.ConfigBootSource(bootSource);
								break;
							case "StorageRedirection":
								// args[4] is passed on as the image file path; a null result
								// leaves returnString empty, so the run exits with 1.
								string flag1 = await _HLApiClient.StartStorageRedirection(args[4]);
								if (flag1 != null)
									returnString = flag1.ToString();
								break;
							case "StorageRedirectionBoot":
								string flag2 = await _HLApiClient.StartStorageRedirectionReboot(args[4]);
								if (flag2 != null)
									returnString = flag2.ToString();
								break;
							case "SetWifiProfile":
								string flag3 = _HLApiClient.SetWifiProfile(args[4],args[5],args[6]);
								if (flag3 != null)
									returnString = flag3.ToString();
								break;
							case "DeleteWifiProfile":
								string flag4 = _HLApiClient.DeleteWifiProfile(args[4]);
								if (flag4 != null)
									returnString = flag4.ToString();
								break;
							default:
								returnString = "SUCCESS";
								break;
						}

					}
					else
					{
						returnString += (_HLApiClient == null ? "_HLApiClient == null" : $"_HLApiClient {_HLApiClient.isReady}");
						returnCode = 1;
					}
				}
				if (_WSManClient != null)
				{
					amtaction = args[3];

					switch (amtaction)
					{
						case "UpdateAdmin":
							if (args.Length >= 6)
							{
								returnString = _WSManClient.UpdateAdminAccount(args[4],args[5]);
							}
							break;
						case "SetDefaultPort":
							returnString = _WSManClient.SetKvmDefaultPort();
							break;
						case "AlarmClock":
							DateTime alarmTime = Convert.ToDateTime(args[4]);
							returnString = _WSManClient.SetAlarmClock(alarmTime, 1);
							break;
						case "DeleteAlarmClocks":
							returnString = _WSManClient.DeleteAllAlarmClocks();
							break;
						case "PowerState":
							PowerState newState = (PowerState)Enum.Parse(typeof(PowerState),args[4]);
							returnString = _WSManClient.ChangeSystemPowerState(newState);
							break;
						case "SetNextBootSource":
							BootSource bootSource = new BootSource(BootSourceEnum.PrimaryRemovableMediaDrive, 2);
							returnString = _WSManClient.ConfigBootSource(bootSource);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				// Appending keeps any earlier result text in front of the exception details in the
				// log line.
				returnString += $"{ex}\n";
				returnCode = 1; 
			}

			// Any other text, including an empty string, keeps exit code 1.
			if (returnString == "SUCCESS")
			{
				returnCode = 0;
			}

			// AppendAllText creates the file when needed, but the ServiceSecurity folder must
			// already exist.
			File.AppendAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity", "amtResult.txt"), amtaction + ": " + returnString + " \n");
			Environment.ExitCode = returnCode;
		}
	}
}
