using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.Terminal
{
    /// <summary>
    /// Logs off terminal-services sessions (before a background session takes the device): the
    /// Windows piece.
    /// </summary>
    public static partial class KillSessions
    {
        private static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSLogoffSession(IntPtr hServer, int sessionId, bool bWait);

        /// <summary>
        /// Logs off each session; returns how many were logged off.
        /// </summary>
        public static int KillSelectedSessions(List<uint> sessionIds)
        {
            int count = 0;
            foreach (uint id in sessionIds)
            {
                try
                {
                    if (WTSLogoffSession(WTS_CURRENT_SERVER_HANDLE, (int)id, false))
                    {
                        count++;
                    }
                }
                catch (Exception ex)
                {
                    GlobalData.logger?.LogError("KillSelectedSessions: " + ex.Message);
                }
            }
            return count;
        }
    }
}
