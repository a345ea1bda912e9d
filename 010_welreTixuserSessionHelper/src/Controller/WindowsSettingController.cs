/*
 * Sets the desktop wallpaper from a local file or a URL. An existing file path is applied
 * directly. Anything else is treated as a URL, downloaded into the ServiceSecurity folder under
 * its last path segment's name, and that copy is applied.
 */
using System.Runtime.InteropServices;
using System.IO;
using System.Net;
using System;

namespace welreTix.userSessionHelper.Controller
{
    public static class WindowsSettingController
    {
        public const int SPI_SETDESKWALLPAPER = 0x0014;
        public const int SPIF_UPDATEINFILE = 0x01;
        /// <summary>
        /// Combined, the flags save the setting to the user profile and broadcast the change so it
        /// takes effect right away.
        /// </summary>
        public const int SPIF_SENDCHANGE = 0x02;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

        public static void SetWallpaper(string wallpaperURI)
        {
           

            // Any string that is not an existing file goes to the download branch. A malformed URL
            // throws UriFormatException from the Uri constructor, and a failed download throws
            // from DownloadFile; neither is caught here.
            if (File.Exists(wallpaperURI))
            {
                
                SystemParametersInfo(SPI_SETDESKWALLPAPER,
                                            0,
                                            wallpaperURI,
                                            SPIF_UPDATEINFILE | SPIF_SENDCHANGE);
            }
            else
            {
                string saveDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ServiceSecurity");
                string[] bgNameArray = wallpaperURI.Split('/');
                // The file name is the text after the last slash, so a URL ending in /img/bg.jpg
                // gives bg.jpg. A query string stays part of the name, and an existing file with
                // that name is overwritten.
                string fileName = bgNameArray[bgNameArray.Length - 1];
                string localBackgroundPath = Path.Combine(saveDirectory, fileName);
                Uri URL = new Uri(wallpaperURI);
                WebClient client = new WebClient();
                client.DownloadFile(URL, localBackgroundPath);
                if (File.Exists(localBackgroundPath))
                {
                    SystemParametersInfo(SPI_SETDESKWALLPAPER,
                                                0,
                                                localBackgroundPath,
                                                SPIF_UPDATEINFILE | SPIF_SENDCHANGE);
                }
            }

        }
    }
}
