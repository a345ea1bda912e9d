using System.Diagnostics;
using System.Runtime.InteropServices;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.Terminal
{
    /// <summary>
    /// Logs user sessions off (Windows terminal services; logind on Linux).
    /// </summary>
    public static partial class KillSessions
    {
        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSLogoffSession(nint hServer, int sessionId, bool bWait);

        public static void KillSelectedSessions(List<uint> sessionIds)
        {
            foreach (var sessionId in sessionIds)
            {
                WTSLogoffSession(nint.Zero, (int)sessionId, false);
            }
        }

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
