/*
 * Takes GDI+ screenshots of either the foreground window's rectangle or one whole screen, and
 * encodes bitmaps as PNG bytes. CaptureWindow also records where the cursor is relative to the
 * captured window, in CursorPosition. Callers receive new bitmaps that they must dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace welreTix.client.Helper
{
    public static class ScreenCapturer
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindowRect(IntPtr hWnd, ref Rect rect);

        /// <summary>
        /// Matches the layout of the Win32 RECT structure that GetWindowRect fills, in screen
        /// coordinates.
        /// </summary>
        private struct Rect
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        public static Point CursorPosition { get; private set; }
        public static Bitmap CaptureWindow()
        {
            var handle = GetForegroundWindow();
            var winRect = new Rectangle();
            var rect = new Rect();
            GetWindowRect(handle, ref rect);
            winRect = new Rectangle(rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top);
            // Example: a window at left 100, top 50 with the cursor at (400, 300) gives
            // CursorPosition (300, 250).
            CursorPosition = new Point(Cursor.Position.X - rect.Left, Cursor.Position.Y - rect.Top);

            var bmp = new Bitmap(winRect.Width, winRect.Height);
            using (var gfxBmp = Graphics.FromImage(bmp))
            {
                // Copies the screen pixels inside the window's rectangle, so any windows covering
                // it also appear in the image.
                gfxBmp.CopyFromScreen(new Point(winRect.Left, winRect.Top), Point.Empty, winRect.Size);
            }
            return bmp;
        }

        public static Bitmap CaptureScreen(Screen scr)
        {
            Bitmap bmp = new Bitmap(scr.Bounds.Width, scr.Bounds.Height, PixelFormat.Format32bppRgb);
            Graphics gfxScreenshot = Graphics.FromImage(bmp);
            // Copies from the screen's own Bounds origin, which can be negative for monitors left
            // of or above the primary one.
            gfxScreenshot.CopyFromScreen(scr.Bounds.X, scr.Bounds.Y, 0, 0, scr.Bounds.Size, CopyPixelOperation.SourceCopy);
            return bmp;
        }


        public static byte[] GetBytearr(Bitmap bmp)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // PNG is lossless.
                bmp.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }

        }
    }
}
