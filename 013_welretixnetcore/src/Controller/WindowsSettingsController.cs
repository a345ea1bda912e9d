/*
 * Applies two desktop settings: the wallpaper, through a user32 SystemParametersInfo call, and the
 * computer name, through a PowerShell Rename-Computer command. Both methods are static, log
 * through GlobalData.logger and turn any exception into a false result.
 */
using welreTix.netcore;
using welreTix.netcore.Data;

using Microsoft.Extensions.Logging;

using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace welreTix.netcore.Controller
{
	public class WindowsSettingsController
	{
		/// <summary>
		/// SPI_SETDESKWALLPAPER selects the wallpaper action; the two flags are combined to 0x03 so
		/// the change is saved to the user profile and broadcast to running windows.
		/// </summary>
		public const int SPI_SETDESKWALLPAPER = 20;
		public const int SPIF_UPDATEINFILE = 0x01;
		public const int SPIF_SENDCHANGE = 0x02;

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern int SystemParametersInfo(
			int uAction, int uParam, string lpvParam, int fuWinIni);

		/// <summary>
		/// A path to an existing file is applied directly; anything else is treated as a URI,
		/// downloaded into the ServiceSecurity folder under common application data and then
		/// applied.
		/// </summary>
		public static bool SetWallpaper(string wallpaperURI)
		{
			try
			{			
			
				if (File.Exists(wallpaperURI))
				{
					SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, wallpaperURI, SPIF_UPDATEINFILE | SPIF_SENDCHANGE);
				}
				else
				{
					string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\ServiceSecurity\\";

					// For a URI ending in /img/bg.jpg the file name is bg.jpg; a URI ending in a
					// slash gives an empty name and is rejected below.
					var imageName = wallpaperURI.Split('/');
					string wallpaper_filename = Path.GetFileName(imageName[imageName.Length - 1]);

					string wallpaperFile = Path.GetFullPath(path + wallpaper_filename);

					// The full-path check rejects names that resolve outside the ServiceSecurity
					// folder.
					if (string.IsNullOrEmpty(wallpaper_filename) || !wallpaperFile.StartsWith(Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase))
					{
						GlobalData.logger.LogInformation("SetWallpaper invalid file name: " + wallpaperURI);
						return false;
					}

					Uri uri = new Uri(wallpaperURI);
					WebClient webclient = new WebClient();
					webclient.DownloadFile(uri, wallpaperFile);

					if (System.IO.File.Exists(wallpaperFile))
					{
						SystemParametersInfo(SPI_SETDESKWALLPAPER, 0, wallpaperFile, SPIF_UPDATEINFILE | SPIF_SENDCHANGE);
					}
					else
					{
						GlobalData.logger.LogInformation("SetWallpaper File not found: " + wallpaperFile);
						return false;
					}
				}
				// The SystemParametersInfo return value is not checked, so true only means no
				// exception occurred and a file was present.
				return true;
			}
			catch (Exception ex)
			{
				GlobalData.logger.LogError("SetWallpaper: " + ex);
				return false;
			}
		}


		public static async Task<bool> SetDeviceName(string newName)
		{
			GlobalData.logger.LogInformation("SetDeviceName: " + newName);
			try
			{
				// The pattern admits 1 to 63 letters, digits, underscores or hyphens; PC-01
				// passes, while a name with a space or 64 characters fails.
				if (string.IsNullOrEmpty(newName) || !Regex.IsMatch(newName, "^[A-Za-z0-9_-]{1,63}$"))
				{
					GlobalData.logger.LogError("SetDeviceName: invalid device name");
					return false;
				}

				// The validated name cannot contain a quote, so it cannot end the quoted argument;
				// -Force skips confirmation.
				string powershellCommand = "Rename-Computer -NewName \"" + newName + "\" -Force -PassThru";

				var succes = await PowerShellTaskRunner.Instance.RunPowershellCommandLocal(powershellCommand);
		
				return succes;

			}
			catch (Exception ex)
			{
				GlobalData.logger.LogError("SetDeviceName: " + ex);
				return false;
			}
		}

	}
}
