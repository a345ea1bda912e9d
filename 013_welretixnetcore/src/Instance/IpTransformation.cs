using System.Net;
using System.Net.NetworkInformation;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary
{
    /// <summary>
    /// Address helpers for devices in the local network.
    /// </summary>
    public static partial class IpTransformation
    {
        private static readonly HttpClient _http = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) };

        /// <summary>
        /// The HTTP status the address answers on its web port; NotFound when nothing answers.
        /// </summary>
        public static HttpStatusCode GetCode(string ip)
        {
            try
            {
                var url = ip.Contains("://") ? ip : "http://" + ip;
                using (var response = _http.GetAsync(url).Result)
                {
                    return response.StatusCode;
                }
            }
            catch (Exception)
            {
                return HttpStatusCode.NotFound;
            }
        }

        /// <summary>
        /// The MAC address of a neighbour from the system's neighbour table (reached once by ping);
        /// "" when it is not there, null when the table cannot be read.
        /// </summary>
        public static string GetMacAddress(string ip)
        {
            try
            {
                using (var ping = new Ping())
                {
                    ping.Send(ip, 1000);
                }
            }
            catch (Exception)
            {
                // The table may still hold the address.
            }
            try
            {
                var lines = OperatingSystem.IsWindows() ? Run("arp", "-a " + ip) : Run("ip", "neigh show " + ip);
                if (lines == null)
                    return null;
                var match = System.Text.RegularExpressions.Regex.Match(lines, "([0-9a-fA-F]{2}[:-]){5}[0-9a-fA-F]{2}");
                return match.Success ? match.Value.Replace('-', ':').ToUpper() : "";
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string Run(string file, string arguments)
        {
            using (var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true }))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
