/*
 * Window that, while it exists, installs a system-wide low-level keyboard hook. The hook swallows
 * Alt+Tab, Alt+Esc, Alt+F4, Esc and the Windows keys, and passes every other keystroke to the next
 * hook. The hook is installed in the constructor and removed in the Closed handler, so the
 * blocking lasts from construction until the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using Keys = System.Windows.Forms.Keys;

namespace welreTix.client.Controls
{
    /// <summary>
    /// Interaction logic for BlockScreenWindow.xaml
    /// </summary>
    public partial class BlockScreenWindow : Window
    {
        IntPtr hHook;

        /// <summary>
        /// Field order and sizes mirror the native keyboard hook structure so it can be marshaled
        /// by reference; only vkCode and flags are read.
        /// </summary>
        private struct KBDLLHOOKSTRUCT
        {
            public int vkCode;
            int scanCode;
            public int flags;
            int time;
            int dwExtraInfo;
        }
        private delegate int LowLevelKeyboardProcDelegate(int nCode, int wParam, ref KBDLLHOOKSTRUCT lParam);


        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProcDelegate lpfn, IntPtr hMod, int dwThreadId);

        private const int WH_KEYBOARD_LL = 13;
        /// <summary>
        /// Static, so it keeps no reference to the window. Negative nCode values are always
        /// forwarded unchanged, as the hook chain requires.
        /// </summary>
        static int LowLevelKeyboardProc(int nCode, int wParam, ref KBDLLHOOKSTRUCT lParam)
        {
            if (nCode >= 0)
            {
                // 256, 257, 260 and 261 are the key-down, key-up, system-key-down and
                // system-key-up messages. The unsigned subtraction tests each pair in one compare:
                // 257 - 256 = 1 passes, while 255 - 256 wraps to a huge value and fails.
                bool flag = ((uint)(wParam - 256) <= 1 || (uint)(wParam - 260) <= 1);
                // A flags value of 32 marks a key pressed with Alt held, and 1 marks an extended
                // key such as the Windows keys.
                if (flag)
                {
                    // Disable ALT+TAB, ALT+ESC, ALT+F4, ESC and the Windows keys
                    if (lParam.vkCode == (int)Keys.Tab && lParam.flags == 32
                       || lParam.vkCode == (int)Keys.Escape && lParam.flags == 32
                       || lParam.vkCode == (int)Keys.F4 && lParam.flags == 32
                       || lParam.vkCode == (int)Keys.Escape && lParam.flags == 0
                       || lParam.vkCode == (int)Keys.LWin && lParam.flags == 1
                       || lParam.vkCode == (int)Keys.RWin && lParam.flags == 1)
                    {
                        // Returning nonzero without calling the next hook stops the keystroke from
                        // reaching any application.
                        return 1;
                    }
                }
            }
            return CallNextHookEx(0, nCode, wParam, ref lParam);
        }

        /// <summary>
        /// Kept in a field so the delegate handed to native code stays alive and is not
        /// garbage-collected while the hook is installed.
        /// </summary>
        LowLevelKeyboardProcDelegate hookProc;

        [DllImport("user32.dll")]
        static extern int CallNextHookEx(int hHook, int nCode, int wParam, ref KBDLLHOOKSTRUCT lParam);

        [DllImport("user32.dll")]
        static extern bool UnhookWindowsHookEx(IntPtr hHook);

        [DllImport("kernel32.dll")]
        static extern IntPtr GetModuleHandle(IntPtr path);

        public BlockScreenWindow()
        {
            InitializeComponent();

            IntPtr hInstance = GetModuleHandle(IntPtr.Zero);
            hookProc = LowLevelKeyboardProc;
            // Thread id 0 makes the hook apply to all threads on the desktop, not just this
            // application.
            hHook = SetWindowsHookEx(WH_KEYBOARD_LL, hookProc, hInstance, 0);
            Closed += Window_Closed;
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            UnhookWindowsHookEx(hHook);
        }
    }
}
