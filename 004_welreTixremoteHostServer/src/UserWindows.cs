/*
 * Reads the name of the desktop currently receiving user input through user32 P/Invoke:
 * OpenInputDesktop gets a handle, GetUserObjectInformationW fills a buffer with the name, and
 * CloseDesktop releases the handle. GetCurrentDesktop returns null when opening or querying fails.
 * ACCESS_MASK supplies the rights flag passed when opening.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace welreTix.remoteHostServer
{
    internal static class UserWindows
    {
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool CloseDesktop(IntPtr hDesktop);

        /// <summary>
        /// nLength is the buffer size in bytes; lpnLengthNeeded reports the bytes the data needs,
        /// including the terminating null.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool GetUserObjectInformationW(
            IntPtr hObj,
            int nIndex,
            [Out] byte[] pvInfo,
            uint nLength,
            out uint lpnLengthNeeded);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr OpenInputDesktop(
           uint dwFlags,
           bool fInherit,
           ACCESS_MASK dwDesiredAccess);


        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr OpenInputDesktop(
            string lpszDesktop,
            uint dwFlags,
            bool fInherit,
            ACCESS_MASK dwDesiredAccess);

        /// <summary>
        /// Returns a desktop name such as Default or Winlogon, or null.
        /// </summary>
        public static string GetCurrentDesktop()
        {
            IntPtr hDesk = IntPtr.Zero;
            byte[] memInfo = new byte[256];
            uint lengthNeeded;
            string desktopName = null;

            try
            {
                // P/Invoke reports a failed open as IntPtr.Zero rather than throwing, so this
                // catch covers marshaling or loading errors; a zero handle then makes the query
                // below return false.
                hDesk = OpenInputDesktop(0, true, ACCESS_MASK.GENERIC_ALL);
            }
            catch
            {
                return null;
            }

            try
            {
                // Index 2 is UOI_NAME, the object's name; 256 bytes hold up to 127 UTF-16
                // characters plus the terminator.
                if (GetUserObjectInformationW(hDesk, 2, memInfo, 256, out lengthNeeded))
                {
                    // lengthNeeded counts bytes, so Take keeps only the name, e.g. 16 bytes for
                    // "Default" with its terminator; Replace then strips the null character.
                    desktopName = Encoding.Unicode.GetString(memInfo.Take((int)lengthNeeded).ToArray()).Replace("\0", "");
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }

            try
            {
                CloseDesktop(hDesk);
            }
            catch { }
            return desktopName;
        }

        /// <summary>
        /// The values mix standard, generic, desktop and window-station rights, so several names
        /// share a value: DESKTOP_READOBJECTS and WINSTA_ENUMDESKTOPS are both 1.
        /// </summary>
        [Flags]
        public enum ACCESS_MASK : uint
        {
            DELETE = 0x00010000,
            READ_CONTROL = 0x00020000,
            WRITE_DAC = 0x00040000,
            WRITE_OWNER = 0x00080000,
            SYNCHRONIZE = 0x00100000,
            STANDARD_RIGHTS_REQUIRED = 0x000F0000,
            STANDARD_RIGHTS_READ = 0x00020000,
            STANDARD_RIGHTS_WRITE = 0x00020000,
            STANDARD_RIGHTS_EXECUTE = 0x00020000,
            STANDARD_RIGHTS_ALL = 0x001F0000,
            SPECIFIC_RIGHTS_ALL = 0x0000FFFF,
            ACCESS_SYSTEM_SECURITY = 0x01000000,
            MAXIMUM_ALLOWED = 0x02000000,
            GENERIC_READ = 0x80000000,
            GENERIC_WRITE = 0x40000000,
            GENERIC_EXECUTE = 0x20000000,
            GENERIC_ALL = 0x10000000,
            DESKTOP_READOBJECTS = 0x00000001,
            DESKTOP_CREATEWINDOW = 0x00000002,
            DESKTOP_CREATEMENU = 0x00000004,
            DESKTOP_HOOKCONTROL = 0x00000008,
            DESKTOP_JOURNALRECORD = 0x00000010,
            DESKTOP_JOURNALPLAYBACK = 0x00000020,
            DESKTOP_ENUMERATE = 0x00000040,
            DESKTOP_WRITEOBJECTS = 0x00000080,
            DESKTOP_SWITCHDESKTOP = 0x00000100,
            WINSTA_ENUMDESKTOPS = 0x00000001,
            WINSTA_READATTRIBUTES = 0x00000002,
            WINSTA_ACCESSCLIPBOARD = 0x00000004,
            WINSTA_CREATEDESKTOP = 0x00000008,
            WINSTA_WRITEATTRIBUTES = 0x00000010,
            WINSTA_ACCESSGLOBALATOMS = 0x00000020,
            WINSTA_EXITWINDOWS = 0x00000040,
            WINSTA_ENUMERATE = 0x00000100,
            WINSTA_READSCREEN = 0x00000200,
            WINSTA_ALL_ACCESS = 0x0000037F
        }
    }
}
