using System;
using System.Runtime.InteropServices;

namespace welreTix.RemoteHelper.Marshalled.LinuxMarshalled
{
    public class PemLib
    {
        [DllImport("libpam.so.0")]
        private static extern int pam_authenticate(IntPtr pamh, int flags);

        [DllImport("libpam.so.0")]
        private static extern int pam_start(string service, string user, IntPtr pamConv, out IntPtr pamh);

        [DllImport("libpam.so.0")]
        private static extern int pam_end(IntPtr pamh, int status);

        private const int PamSuccess = 0;
        private const int PamBufErr = 5;
        private const int PamConvErr = 19;
        private const int PamPromptEchoOff = 1;

        // Returns true if successful, false if unsuccessful
        public static unsafe bool Authenticate(string username, string password)
        {
            IntPtr pamh = IntPtr.Zero;
            IntPtr secret = Marshal.StringToHGlobalAnsi(password ?? string.Empty);
            // pam_conv layout: the callback pointer, then appdata_ptr, which carries the password
            // to Converse.
            IntPtr conv = Marshal.AllocHGlobal(2 * IntPtr.Size);
            try
            {
                delegate* unmanaged<int, IntPtr*, IntPtr*, IntPtr, int> converse = &Converse;
                Marshal.WriteIntPtr(conv, 0, (IntPtr)converse);
                Marshal.WriteIntPtr(conv, IntPtr.Size, secret);

                // Uses the "login" PAM service, so that service's policy decides which checks run.
                int retval = pam_start("login", username, conv, out pamh);

                if (retval != 0)
                {
                    return false;
                }

                // Authenticate user

                retval = pam_authenticate(pamh, 0);

                // Ends the session with the authenticate result so modules see the final status.
                pam_end(pamh, retval);

                return retval == 0;
            }
            finally
            {
                // Zeroes the password copy before freeing it; conv is freed only after pam_end has
                // run.
                Marshal.ZeroFreeGlobalAllocAnsi(secret);
                Marshal.FreeHGlobal(conv);
            }
        }

        // Answers the password prompts of the PAM modules with the password passed in appdataPtr.
        [UnmanagedCallersOnly]
        private static unsafe int Converse(int numMsg, IntPtr* msg, IntPtr* resp, IntPtr appdataPtr)
        {
            // Reports a conversation error to PAM when there are no messages or a pointer is
            // missing.
            if (numMsg <= 0 || msg == null || resp == null)
            {
                return PamConvErr;
            }

            try
            {
                int entrySize = 2 * IntPtr.Size;
                IntPtr responses = Marshal.AllocHGlobal((nint)numMsg * entrySize);
                // Cleared so prompts left unanswered get null responses.
                new Span<byte>((void*)responses, numMsg * entrySize).Clear();

                for (int i = 0; i < numMsg; i++)
                {
                    // Reads msg_style, the first int of each pam_message.
                    int style = *(int*)msg[i];
                    if (style == PamPromptEchoOff)
                    {
                        string answer = Marshal.PtrToStringAnsi(appdataPtr) ?? string.Empty;
                        // Each response is allocated here and handed to PAM, which frees it along
                        // with the array.
                        Marshal.WriteIntPtr(responses, i * entrySize, Marshal.StringToHGlobalAnsi(answer));
                    }
                }

                *resp = responses;
                return PamSuccess;
            }
            catch
            {
                return PamBufErr;
            }
        }
    }
}
