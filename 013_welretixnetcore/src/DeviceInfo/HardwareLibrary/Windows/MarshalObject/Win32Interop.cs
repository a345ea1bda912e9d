using System.Runtime.InteropServices;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.MarshalObject
{
    /// <summary>
    /// Starts processes from the agent's service (session 0) in a user's interactive session: with
    /// the token of the user at the console, or with a token from a user name and password.
    /// </summary>
    public static partial class Win32Interop
    {
        private const int WTSUserName = 5;

        public static string GetCurrentDesktop()
        {
            return "winsta0\\default";
        }

        /// <summary>
        /// Runs the command line as the user logged on at the console, on the given desktop; false
        /// when nobody is logged on or the start fails.
        /// </summary>
        public static bool OpenInteractiveProcess(string applicationName, string desktopName, bool hiddenWindow, out ADVAPI32.PROCESS_INFORMATION procInfo)
        {
            return OpenInteractiveProcess(applicationName, desktopName, hiddenWindow, ADVAPI32.WTSGetActiveConsoleSessionId(), out procInfo);
        }

        /// <summary>
        /// As above, in the given terminal-services session.
        /// </summary>
        public static bool OpenInteractiveProcess(string applicationName, string desktopName, bool hiddenWindow, uint sessionId, out ADVAPI32.PROCESS_INFORMATION procInfo)
        {
            procInfo = new ADVAPI32.PROCESS_INFORMATION();
            if (!ADVAPI32.WTSQueryUserToken(sessionId, out IntPtr userToken))
            {
                return false;
            }
            try
            {
                return CreateProcess(userToken, applicationName, null, desktopName, !hiddenWindow, out procInfo);
            }
            finally
            {
                ADVAPI32.CloseHandle(userToken);
            }
        }

        /// <summary>
        /// Logs the user on interactively; the token, or zero when the logon fails.
        /// </summary>
        public static nint CreateNewSession(string userName, string password, string domainName)
        {
            return ADVAPI32.LogonUser(userName, domainName, password, ADVAPI32.LOGON32_LOGON_INTERACTIVE, ADVAPI32.LOGON32_PROVIDER_DEFAULT, out IntPtr token)
                ? token
                : nint.Zero;
        }

        /// <summary>
        /// Checks a logon: (-1, token) when it succeeds, else (the Win32 error, zero).
        /// </summary>
        public static KeyValuePair<int, nint> GetToken(string domainName, string userName, string password)
        {
            nint token = CreateNewSession(userName, password, domainName);
            return token != nint.Zero
                ? new KeyValuePair<int, nint>(-1, token)
                : new KeyValuePair<int, nint>(Marshal.GetLastWin32Error(), nint.Zero);
        }

        /// <summary>
        /// Logs the user on and starts the command line visibly with that logon: null on success,
        /// else the reason.
        /// </summary>
        public static string CreateNEwSession(string userName, string domainName, string password, string commandLine)
        {
            nint token = CreateNewSession(userName, password, domainName);
            if (token == nint.Zero)
            {
                return "logon failed: " + Marshal.GetLastWin32Error();
            }
            try
            {
                return StartProcessAsCurrentUser(token, commandLine, null, null, true) ? null : "start failed: " + Marshal.GetLastWin32Error();
            }
            finally
            {
                ADVAPI32.CloseHandle(token);
            }
        }

        /// <summary>
        /// Starts appPath (or the command line alone when appPath is null) with the user's token.
        /// </summary>
        public static bool StartProcessAsCurrentUser(nint userToken, string cmdLine, string appPath, string workDir, bool visible)
        {
            bool started = CreateProcess(userToken, cmdLine, appPath, GetCurrentDesktop(), visible, out ADVAPI32.PROCESS_INFORMATION procInfo, workDir);
            if (started)
            {
                ADVAPI32.CloseHandle(procInfo.hThread);
                ADVAPI32.CloseHandle(procInfo.hProcess);
            }
            return started;
        }

        /// <summary>
        /// The user name of a terminal-services session, or an empty string.
        /// </summary>
        public static string GetUsernameFromSessionId(uint sessionId)
        {
            if (!ADVAPI32.WTSQuerySessionInformation(IntPtr.Zero, sessionId, WTSUserName, out IntPtr buffer, out _))
            {
                return string.Empty;
            }
            try
            {
                return Marshal.PtrToStringUni(buffer) ?? string.Empty;
            }
            finally
            {
                ADVAPI32.WTSFreeMemory(buffer);
            }
        }

        private static bool CreateProcess(IntPtr token, string cmdLine, string appPath, string desktop, bool visible, out ADVAPI32.PROCESS_INFORMATION procInfo, string workDir = null)
        {
            procInfo = new ADVAPI32.PROCESS_INFORMATION();
            if (!ADVAPI32.DuplicateTokenEx(token, ADVAPI32.MAXIMUM_ALLOWED, IntPtr.Zero, ADVAPI32.SecurityImpersonation, ADVAPI32.TokenPrimary, out IntPtr primaryToken))
            {
                return false;
            }
            IntPtr environment = IntPtr.Zero;
            try
            {
                ADVAPI32.CreateEnvironmentBlock(out environment, primaryToken, false);
                ADVAPI32.STARTUPINFO startupInfo = new ADVAPI32.STARTUPINFO
                {
                    cb = Marshal.SizeOf<ADVAPI32.STARTUPINFO>(),
                    lpDesktop = desktop,
                    dwFlags = ADVAPI32.STARTF_USESHOWWINDOW,
                    wShowWindow = visible ? ADVAPI32.SW_SHOW : ADVAPI32.SW_HIDE
                };
                uint flags = ADVAPI32.NORMAL_PRIORITY_CLASS | ADVAPI32.CREATE_UNICODE_ENVIRONMENT | (visible ? ADVAPI32.CREATE_NEW_CONSOLE : ADVAPI32.CREATE_NO_WINDOW);
                return ADVAPI32.CreateProcessAsUser(primaryToken, appPath, cmdLine, IntPtr.Zero, IntPtr.Zero, false, flags, environment, workDir,
                                                    ref startupInfo, out procInfo);
            }
            finally
            {
                if (environment != IntPtr.Zero)
                {
                    ADVAPI32.DestroyEnvironmentBlock(environment);
                }
                ADVAPI32.CloseHandle(primaryToken);
            }
        }
    }
}
