/*
 * Shows a small notice window with a user name in the bottom-right corner of the work area while a
 * process whose name contains "RemoteProcessAccess" is running, and can kill that process.
 * StartCheckRemote starts a threading timer that polls the process list. The callback creates the
 * window on the UI dispatcher when the process appears. Once the window has been shown and the
 * process is gone, the callback closes it and disposes the timer. A monitor lock makes overlapping
 * callbacks return at once.
 */
using welreTix.client.Controls;

using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;

namespace welreTix.client.Helper
{
    public static class RemoteHelper
    {
        #region - - Properties & Fields - -

        private static RemoteUserWindow remoteUserWindow;
        private static Timer _checkRemoteTimer;
        private static readonly object _checkLock = new object();
        private static int CheckCounter { get; set; }
        private static string RemoteUserName { get; set; }

        #endregion

        #region - - Methodes - -

        public static void StartCheckRemote(string userName = "...")
        {
            RemoteUserName = userName;
            // Due time 0 and period 10 ms: the first check runs immediately, then every 10 ms.
            // Ticks that arrive while an earlier one still holds the lock are skipped.
            _checkRemoteTimer = new Timer(_checkRemoteTimer_Elapsed, null, 0, 10);
        }

        private static void _checkRemoteTimer_Elapsed(object sender)
        {
            // TryEnter does not block, so a tick that overlaps a running check simply returns
            // instead of queueing up.
            if (!Monitor.TryEnter(_checkLock))
            {
                return;
            }
            try
            {
            if (IsRemoteRunning())
            {
                if (remoteUserWindow == null)
                {
                    // The window is created and shown on the application's UI thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Dispatcher.Invoke is synchronous, so the field is set before the lock is
                        // released and the next tick does not create a second window.
                        remoteUserWindow = new RemoteUserWindow
                        {
                            RemoteUser = { Text = RemoteUserName }
                        };
                        var screen = SystemParameters.WorkArea;
                        // Anchors the window to the bottom-right corner. For a work area whose
                        // right edge is at 1920 and a window 300 wide, Left becomes 1620.
                        remoteUserWindow.Left = screen.Right - remoteUserWindow.Width;
                        remoteUserWindow.Top = screen.Bottom - remoteUserWindow.Height;
                        remoteUserWindow.Show();
                    });
                }
            }
            else
            {
                // Polling stops only after a window was shown and the process then ended. If the
                // process never appears, the timer keeps running.
                if (remoteUserWindow != null)
                {
                    Application.Current.Dispatcher.Invoke(() => remoteUserWindow.Close());
                    remoteUserWindow = null;
                    _checkRemoteTimer.Dispose();
                    _checkRemoteTimer = null;
                }
            }
            }
            finally
            {
                Monitor.Exit(_checkLock);
            }
        }

        public static bool IsRemoteRunning()
        {
            Process[] processes = null;
            try
            {
                processes = Process.GetProcesses();
            }
            catch (Exception ex)
            {
                GlobalData.logger.Info("IsRemoteRunning GetProcesses ERROR: " + ex);
                return false;
            }
            if (processes != null && processes.Length > 0)
            {
                // Case-sensitive substring match on the process name; the first match is enough.
                var process = processes.FirstOrDefault(x => x.ProcessName.Contains("RemoteProcessAccess"));
                if (process != null)
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        public static void StopRemote()
        {
            Process[] processes = null;
            try
            {
                processes = Process.GetProcesses();
            }
            catch (Exception ex)
            {
                GlobalData.logger.Info("StopRemote GetProcesses ERROR: " + ex);
            }
            if (processes != null && processes.Length > 0)
            {
                // Only the first matching process is killed. Errors while listing or killing
                // processes are logged, not thrown.
                var process = processes.FirstOrDefault(x => x.ProcessName.Contains("RemoteProcessAccess"));
                if (process != null)
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception ex)
                    {
                        GlobalData.logger.Info("StopRemote KillProcess ERROR: " + ex);
                    }
                }
            }
        }

        #endregion
    }
}
