using System;
using System.Runtime.InteropServices;

namespace welreTix.RemoteHelper.Marshalled.LinuxMarshalled
{
    /// <summary>
    /// Xlib (and the XTest extension) calls used for screen capture and input.
    /// </summary>
    public static class LibX11
    {
        [DllImport("libX11.so.6")]
        public static extern nint XOpenDisplay(string display);

        [DllImport("libX11.so.6")]
        public static extern int XSync(nint display, bool discard);

        [DllImport("libX11.so.6")]
        public static extern int XScreenCount(nint display);

        [DllImport("libX11.so.6")]
        public static extern nint XScreenOfDisplay(nint display, int screenNumber);

        [DllImport("libX11.so.6")]
        public static extern int XWidthOfScreen(nint screen);

        [DllImport("libX11.so.6")]
        public static extern int XHeightOfScreen(nint screen);

        [DllImport("libX11.so.6")]
        public static extern nint XRootWindow(nint display, int screenNumber);

        [DllImport("libX11.so.6")]
        public static extern nint XGetImage(nint display, nint drawable, int x, int y, int width, int height, long planeMask, int format);

        [DllImport("libX11.so.6")]
        public static extern int XDestroyImage(nint image);

        [DllImport("libXtst.so.6")]
        public static extern int XTestFakeMotionEvent(nint display, int screenNumber, int x, int y, ulong delay);

        /// <summary>
        /// The leading fields of Xlib's XImage.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct XImage
        {
            public int width;
            public int height;
            public int xoffset;
            public int format;
            public nint data;
            public int byte_order;
            public int bitmap_unit;
            public int bitmap_bit_order;
            public int bitmap_pad;
            public int depth;
            public int bytes_per_line;
            public int bits_per_pixel;
            public nuint red_mask;
            public nuint green_mask;
            public nuint blue_mask;
        }
    }

    public static class LibC
    {
        [DllImport("libc.so.6")]
        public static extern uint geteuid();

        [DllImport("libc.so.6")]
        public static extern nint getpwuid(uint uid);

        [DllImport("libc.so.6")]
        public static extern int prctl(int option, string arg2);
    }
}
