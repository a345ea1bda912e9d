using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;

namespace welreTix.netcore.Data.RemoteObjects.BackGroundModels
{
    /// <summary>
    /// A user session of the device with a logged-on user: Windows terminal-services sessions,
    /// logind sessions on Linux.
    /// </summary>
    public class ForeGroundSession
    {
        public uint SessionId { get; set; }

        /// <summary>
        /// User name of the session.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// True for a remote desktop session (window station RDP-...).
        /// </summary>
        public bool IsRdp { get; set; }

        /// <summary>
        /// The sessions that have a user; null when they cannot be read.
        /// </summary>
        public static List<ForeGroundSession> GetSessions()
        {
            try
            {
                return OperatingSystem.IsWindows() ? GetWindowsSessions(activeOnly: false) : GetLinuxSessions();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// True when the named user has an active (connected, unlocked on Linux) session.
        /// </summary>
        public static bool CheckSession(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    return GetWindowsSessions(activeOnly: true).Any(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                }
                return GetLinuxSessions().Any(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)
                                                   && GetSessLinux(x.SessionId.ToString()) == 2);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The sessions with a user, each with its state (true = active), whether it is remote, and its type
        /// (true = remote); null when they cannot be read.
        /// </summary>
        public static List<FullSessionInfo> GetFullInfo(SessionsEnum? session)
        {
            var sessions = GetSessions();
            if (sessions == null)
            {
                return null;
            }
            return sessions.Select(x =>
            {
                bool active = OperatingSystem.IsWindows() ? CheckSession(x.Name) : GetSessLinux(x.SessionId.ToString()) == 2;
                bool remote = x.IsRdp || (!OperatingSystem.IsWindows() && GetSessLinux(x.SessionId.ToString()) == 5);
                return new FullSessionInfo
                {
                    SessionId = x.SessionId,
                    Name = x.Name,
                    State = active,
                    IsRemote = remote,
                    Type = remote
                };
            }).ToList();
        }

        /// <summary>
        /// State of a logind session: 0 closed/unknown, 1 closing, 2 active and unlocked,
        /// 3 idle (online), 4 locked, 5 remote access.
        /// </summary>
        public static int GetSessLinux(string ses)
        {
            var properties = ReadLoginctl($"show-session {ses} -p State -p LockedHint -p Remote")
                .Split('\n', StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Split('=', 2))
                .Where(x => x.Length == 2)
                .ToDictionary(x => x[0].Trim(), x => x[1].Trim());

            properties.TryGetValue("State", out string state);
            if (properties.TryGetValue("Remote", out string remote) && remote == "yes")
            {
                return 5;
            }
            switch (state)
            {
                case "closing":
                    return 1;
                case "active":
                    return properties.TryGetValue("LockedHint", out string locked) && locked == "yes" ? 4 : 2;
                case "online":
                    return 3;
                default:
                    return 0;
            }
        }

        private static List<ForeGroundSession> GetLinuxSessions()
        {
            // Lines: SESSION UID USER SEAT TTY
            var sessions = new List<ForeGroundSession>();
            foreach (var line in ReadLoginctl("list-sessions --no-legend").Split('\n', StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 3 && uint.TryParse(parts[0], out uint id))
                {
                    sessions.Add(new ForeGroundSession { SessionId = id, Name = parts[2], IsRdp = false });
                }
            }
            return sessions;
        }

        private static string ReadLoginctl(string arguments)
        {
            var psi = new ProcessStartInfo("loginctl", arguments)
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            using var process = Process.Start(psi);
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        private static List<ForeGroundSession> GetWindowsSessions(bool activeOnly)
        {
            var sessions = new List<ForeGroundSession>();
            if (!WTSEnumerateSessions(IntPtr.Zero, 0, 1, out IntPtr buffer, out int count))
            {
                return sessions;
            }
            try
            {
                int size = Marshal.SizeOf<WTS_SESSION_INFO>();
                for (int i = 0; i < count; i++)
                {
                    var info = Marshal.PtrToStructure<WTS_SESSION_INFO>(buffer + i * size);
                    if (activeOnly && info.State != WTS_CONNECTSTATE_CLASS.WTSActive)
                    {
                        continue;
                    }
                    string user = QuerySessionString(info.SessionId, WTS_INFO_CLASS.WTSUserName);
                    if (string.IsNullOrEmpty(user))
                    {
                        continue;
                    }
                    sessions.Add(new ForeGroundSession
                    {
                        SessionId = info.SessionId,
                        Name = user,
                        IsRdp = (info.WinStationName ?? string.Empty).StartsWith("RDP", StringComparison.OrdinalIgnoreCase)
                    });
                }
            }
            finally
            {
                WTSFreeMemory(buffer);
            }
            return sessions;
        }

        private static string QuerySessionString(uint sessionId, WTS_INFO_CLASS infoClass)
        {
            if (!WTSQuerySessionInformation(IntPtr.Zero, sessionId, infoClass, out IntPtr buffer, out _))
            {
                return null;
            }
            try
            {
                return Marshal.PtrToStringUni(buffer);
            }
            finally
            {
                WTSFreeMemory(buffer);
            }
        }

        private enum WTS_CONNECTSTATE_CLASS
        {
            WTSActive,
            WTSConnected,
            WTSConnectQuery,
            WTSShadow,
            WTSDisconnected,
            WTSIdle,
            WTSListen,
            WTSReset,
            WTSDown,
            WTSInit
        }

        private enum WTS_INFO_CLASS
        {
            WTSUserName = 5
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WTS_SESSION_INFO
        {
            public uint SessionId;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string WinStationName;
            public WTS_CONNECTSTATE_CLASS State;
        }

        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WTSEnumerateSessions(IntPtr hServer, int reserved, int version, out IntPtr sessionInfo, out int count);

        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, uint sessionId, WTS_INFO_CLASS infoClass, out IntPtr buffer, out int bytesReturned);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr memory);
    }
}
