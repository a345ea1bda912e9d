using System.Diagnostics;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.Terminal
{
    /// <summary>
    /// Logs user sessions off: the Linux piece (logind).
    /// </summary>
    public static partial class KillSessions
    {
        public static void KillLinux(IEnumerable<string> userNames)
        {
            foreach (var name in userNames)
            {
                using (var process = Process.Start(new ProcessStartInfo("loginctl", "terminate-user " + name) { UseShellExecute = false }))
                {
                    process?.WaitForExit();
                }
            }
        }
    }
}
