/*
 * Decides whether the application named by AppId is already running in an interactive session and
 * derives a local TCP port from the answer. IsExist gets the session list from
 * GetForeGroundSessions, matches the session ids of processes named AppId against it, and writes
 * PortId as a side effect. Send then uses that PortId, so IsExist should run before Send. The four
 * *Ex methods raise the matching lifecycle events.
 */
using welreTix.netcore.Data.RemoteObjects.BackGroundModels;
using welreTix.netcore.Enum;
using welreTix.netcore.Listener;
using System;
using System.Collections.Generic;
using System.Linq;

namespace welreTix.netcore.Instance
{
    public class AppInstance
    {
        public int SessionId { get; set; }
        public int BusyCount { get; set; }
        public bool Busy { get; set; }
        public string AppId { get; set; }
        public int PortId { get; set; }

        public event EventHandler AppCancelled;
        public event EventHandler AppSuspended;
        public event EventHandler AppSuspendingEnded;
        public event EventHandler AppClosed;
        /// <summary>
        /// Subscribers receive a null sender and null EventArgs, here and in the other three
        /// raisers.
        /// </summary>
        public void AppCancelledEx()
        {
            AppCancelled?.Invoke(null, null);
        }
        public void AppSuspendedEx()
        {
            AppSuspended?.Invoke(null, null);
        }
        public void AppSuspendingEndedEx()
        {
            AppSuspendingEnded?.Invoke(null, null);
        }
        public void AppClosedEx()
        {
            AppClosed?.Invoke(null, null);
        }
        /// <summary>
        /// The foreground path looks at every session except "winlogon". The background path needs
        /// a user name and looks only at sessions with that name.
        /// </summary>
        public AppStartEnum IsExist(bool foreGround, string isPrimaryUserName)
        {
            if (foreGround)
            {
                var foreGroundSessions = GetForeGroundSessions();
                if (foreGroundSessions != null && foreGroundSessions.Count > 0)
                {
                    // PortId starts at 1003 and is offset by the index of the first process found
                    // in a foreground session. For example, if the third process matches, i is 2
                    // and PortId becomes 1005.
                    PortId = 1003;
                    var process = System.Diagnostics.Process.GetProcessesByName(AppId).ToArray();
                    if (process != null && process.Length != 0)
                    {
                        for (int i = 0; i < process.Length; i++)
                        {
                            if (foreGroundSessions.Any(y => y.SessionId == process[i].SessionId))
                            {
                                PortId+= i ;
                                return AppStartEnum.Found;
                            }
                        }
                        // Processes named AppId exist, but none of them runs in a listed session.
                        return AppStartEnum.NotFound;
                    }
                    else
                        return AppStartEnum.NotExist;
                }
                else
                    return AppStartEnum.SessionNotExist;
            }
            else
            {
                // Without a user name the background path has nothing to filter by, so it reports
                // that no session exists.
                if(string.IsNullOrEmpty(isPrimaryUserName))
                    return AppStartEnum.SessionNotExist;
                var foreGroundSessions = GetForeGroundSessions(isPrimaryUserName);
                if (foreGroundSessions != null && foreGroundSessions.Count > 0)
                {
                    // Once a session with this name is found, the result is UserInUse.
                    if(!string.IsNullOrEmpty(isPrimaryUserName))
                        return AppStartEnum.UserInUse;

                    var process = System.Diagnostics.Process.GetProcessesByName(AppId);
                    for (int i = 0; i < process.Length; i++)
                    {
                        if (foreGroundSessions.Any(y => y.SessionId == process[i].SessionId))
                        {
                            PortId+=i;
                            return AppStartEnum.Found;
                        }
                    }
                    return AppStartEnum.NotFound;
                }
                else
                {
                    // No session carries the user's name, so the caller is told to create one.
                    return AppStartEnum.CreateSession;
                }
            }
        }

        /// <summary>
        /// Returns null on non-Windows systems, which IsExist handles the same way as an empty
        /// list.
        /// </summary>
        List<ForeGroundSession> GetForeGroundSessions(string withPrimary = null)
        {
            if (GlobalData.CurrentOS == OSType.Windows)
            {
                return ForeGroundSession.GetSessions().Where(y => y.Name != "winlogon" && (string.IsNullOrEmpty(withPrimary) ||
                                                                    (!string.IsNullOrEmpty(withPrimary) && y.Name == withPrimary))).ToList();

            }
            else
                return null;
        }

        /// <summary>
        /// Sends to whatever PortId was last set, and returns the status and text pair from
        /// TcpMethods unchanged.
        /// </summary>
        public KeyValuePair<TcpEnum, string> Send(string message)
        {
            return TcpMethods.SendMessageTcp(PortId, message);
        }
    }
}
