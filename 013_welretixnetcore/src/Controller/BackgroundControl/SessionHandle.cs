using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.MarshalObject;

namespace welreTix.netcore.Controller.BackgroundControl
{
    /// <summary>
    /// Windows terminal-services sessions by id: starting a process in one, and its user name.
    /// </summary>
    public static class SessionHandle
    {
        /// <summary>
        /// Runs the command line as the session's user on its default desktop.
        /// </summary>
        public static bool StartSession(uint sessionId, string commandLine)
        {
            bool started = Win32Interop.OpenInteractiveProcess(commandLine, Win32Interop.GetCurrentDesktop(), false, sessionId, out ADVAPI32.PROCESS_INFORMATION info);
            if (started)
            {
                ADVAPI32.CloseHandle(info.hThread);
                ADVAPI32.CloseHandle(info.hProcess);
            }
            return started;
        }

        public static string GetUsernameFromSessionId(uint sessionId)
        {
            return Win32Interop.GetUsernameFromSessionId(sessionId);
        }
    }
}
