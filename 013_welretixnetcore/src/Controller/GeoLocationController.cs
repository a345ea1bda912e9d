using System.Diagnostics;
using System.Runtime.InteropServices;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// The device's position, as the geolocation helper (welreTix.geolocation, next to the agent) prints it.
    /// </summary>
    public static class GeoLocationController
    {
        /// <summary>
        /// The helper's output; null when it prints nothing or cannot be started.
        /// </summary>
        public static async Task<string> GetGeoLocation()
        {
            try
            {
                var startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "welreTix.geolocation" + (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? ".exe" : "")))
                {
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using var process = Process.Start(startInfo);
                string output = await process!.StandardOutput.ReadToEndAsync();
                await process.WaitForExitAsync();
                return string.IsNullOrWhiteSpace(output) ? null : output.Trim();
            }
            catch (Exception ex)
            {
                GlobalData.logger?.Error("GetGeoLocation: " + ex.Message);
                return null;
            }
        }
    }
}
