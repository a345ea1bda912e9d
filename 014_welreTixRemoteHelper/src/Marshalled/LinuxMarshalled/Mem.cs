using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace welreTix.RemoteHelper.Marshalled.LinuxMarshalled
{
    public static class Mem
    {
        // Memcpy similar to the the CopyMemory API
        [DllImport("libc.so.6", EntryPoint = "memcpy")]
        public static extern IntPtr Memcpy(IntPtr dest, IntPtr src, nuint count);

        /// <summary>
        /// Returns 0 when the buffers match; count is taken as int and passed to memcmp as its size
        /// argument.
        /// </summary>
        [DllImport("libc.so.6", EntryPoint = "memcmp")]
        public static unsafe extern int Memcmp(byte* ptr1, byte* ptr2, int count);
    }
}
