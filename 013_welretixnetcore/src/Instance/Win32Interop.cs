using System.Runtime.InteropServices;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.MarshalObject
{
    /// <summary>
    /// Windows logon and process calls (advapi32, kernel32, userenv). Other parts add their calls in
    /// their own pieces of this class.
    /// </summary>
    public static partial class Win32Interop
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        private const uint CREATE_NEW_CONSOLE = 0x00000010;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public nint lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public nint hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out nint phToken);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(nint hToken, string lpApplicationName, string lpCommandLine, nint lpProcessAttributes, nint lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags, nint lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo, out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool CreateEnvironmentBlock(out nint lpEnvironment, nint hToken, bool bInherit);

        [DllImport("userenv.dll", SetLastError = true)]
        private static extern bool DestroyEnvironmentBlock(nint lpEnvironment);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(nint hObject);

        /// <summary>
        /// Logs the account on. Key -1 with a token when it succeeds; otherwise the Win32 error and
        /// no token.
        /// </summary>
        public static KeyValuePair<int, nint> GetToken(string domainName, string userName, string password)
        {
            if (LogonUser(userName, domainName, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out nint token))
                return new KeyValuePair<int, nint>(-1, token);
            return new KeyValuePair<int, nint>(Marshal.GetLastWin32Error(), nint.Zero);
        }

        /// <summary>
        /// The logon token of the account, nint.Zero when the logon fails.
        /// </summary>
        public static nint CreateNewSession(string userName, string password, string domainName)
        {
            var result = GetToken(domainName, userName, password);
            return result.Key == -1 ? result.Value : nint.Zero;
        }

        /// <summary>
        /// Starts the command line as the token's user on its interactive desktop.
        /// </summary>
        public static bool StartProcessAsCurrentUser(nint userToken, string cmdLine, string appPath, string workDir, bool visible)
        {
            var startInfo = new STARTUPINFO();
            startInfo.cb = Marshal.SizeOf(typeof(STARTUPINFO));
            startInfo.lpDesktop = "winsta0\\default";
            startInfo.wShowWindow = (short)(visible ? 5 : 0);
            startInfo.dwFlags = 0x00000001;
            nint environment = nint.Zero;
            try
            {
                CreateEnvironmentBlock(out environment, userToken, false);
                if (!CreateProcessAsUser(userToken, appPath, cmdLine, nint.Zero, nint.Zero, false,
                        CREATE_UNICODE_ENVIRONMENT | (visible ? CREATE_NEW_CONSOLE : 0), environment, workDir, ref startInfo, out PROCESS_INFORMATION procInfo))
                    return false;
                CloseHandle(procInfo.hThread);
                CloseHandle(procInfo.hProcess);
                return true;
            }
            finally
            {
                if (environment != nint.Zero)
                    DestroyEnvironmentBlock(environment);
            }
        }
    }
}
