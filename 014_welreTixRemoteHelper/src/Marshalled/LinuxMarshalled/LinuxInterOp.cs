using welreTix.RemoteHelper.Classes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using static welreTix.RemoteHelper.Marshalled.LinuxMarshalled.LibX11;

namespace welreTix.RemoteHelper.Marshalled.LinuxMarshalled
{
    public static class LinuxInterOp
    {
        /// <summary>
        /// Shared X display connection, opened lazily by Init and reused by every X11 call; a zero
        /// value means not yet opened.
        /// </summary>
        private static nint _display;
        /// <summary>
        /// Allows one screen capture at a time, so two callers never read the shared display at
        /// once.
        /// </summary>
        private static readonly SemaphoreSlim _screenCaptureLock = new SemaphoreSlim(1);

        public static string WatchClipboard()
        {
            try
            {
                // Reads the clipboard through the xclip tool, so the result is empty when the tool
                // cannot be started.
                string clipboard = StartProcessWithResults("xclip", "-o");
                // The half-second pause sits after the read, so every call takes at least that
                // long before returning.
                Thread.Sleep(500);
                return clipboard;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public static string GetName()
        {
            // getpwuid returns a passwd struct whose first field is the name pointer, so reading a
            // string at its start yields the user name.
            return Marshal.PtrToStringAnsi(LibC.getpwuid(LibC.geteuid()));
        }

        public static void SendMouseMove(double xPosition, double yxPosition, int selectedScreen)
        {
            try
            {
                // Opens the display on first use; events are sent to whatever connection Init left
                // in place.
                Init();
                LibX11.XTestFakeMotionEvent(_display, selectedScreen, (int)xPosition, (int)yxPosition, 0);
                // XSync flushes the queued fake motion so the pointer moves now rather than at the
                // next request.
                LibX11.XSync(_display, false);
            }
            catch (Exception ex)
            {
            }
        }

        private static void Init()
        {
            try
            {
                if (_display == System.IntPtr.Zero)
                {
                    // Passing null makes Xlib use the DISPLAY environment variable of this
                    // process.
                    _display = LibX11.XOpenDisplay(null);
                }
            }
            catch (Exception ex)
            {
            }
        }

        public static int GetScreenCount()
        {
            // Expects Init to have run; on a zero display this goes straight to Xlib.
            return LibX11.XScreenCount(_display);
        }


        public static List<Classes.Screen> GetScreens()
        {
            var screens = new List<Classes.Screen>();
            // Screens are laid out diagonally: each one starts where the previous ended on both
            // axes, e.g. two 1920x1080 screens give origins (0,0) and (1920,1080).
            int x = 0, y = 0;
            Init();

            var nn = GetScreenCount();

            for (int i = 0; i < nn; i++)
            {
                var screen = LibX11.XScreenOfDisplay(_display, i);
                int width = LibX11.XWidthOfScreen(screen);
                int height = LibX11.XHeightOfScreen(screen);
                screens.Add(new Classes.Screen
                {
                    Availability = i.ToString(),
                    Id = i,
                    Rectangle = new Rectangle(x, y, width, height)
                });
                x += width;
                y += height;
            }
            return screens;
        }

        /// <summary>
        /// Returns the bounding box of changed pixels, padded by 10 before and 14 after and clamped
        /// to the frame; Rectangle.Empty when nothing differs or on error. Both frames must share
        /// size and a 4-byte pixel layout.
        /// </summary>
        public unsafe static Rectangle GetDiffArea(Bitmap currentFrame, Bitmap previousFrame)
        {
            int width = currentFrame.Width;
            int height = currentFrame.Height;
            int minX = int.MaxValue, minY = int.MaxValue, maxX = int.MinValue, maxY = int.MinValue;
            BitmapData bmpData1 = null;
            BitmapData bmpData2 = null;
            try
            {
                bmpData1 = previousFrame.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadOnly, previousFrame.PixelFormat);
                bmpData2 = currentFrame.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadOnly, currentFrame.PixelFormat);
              
                int cnkSize = 16;
                int pSize = 4;
                // Assumes rows have no padding (stride equals width times 4), which holds for
                // 32-bit formats.
                int size = bmpData1.Height * bmpData1.Width * pSize;
                byte* ptr1 = (byte*)bmpData1.Scan0.ToPointer();
                byte* ptr2 = (byte*)bmpData2.Scan0.ToPointer();

                // Compares 16-byte chunks, four pixels each; the last chunk is never compared
                // because of the strict bound.
                for (int idx = 0; idx < size - cnkSize; idx += cnkSize)
                {
                    byte* pointer1 = ptr1 + idx;
                    byte* pointer2 = ptr2 + idx;
                    if (Mem.Memcmp(pointer1, pointer2, cnkSize) != 0)
                    {
                        // The chunk's first pixel stands for the whole chunk, so x may be off by
                        // up to three pixels; the padding covers that. E.g. idx 8000 at width 1920
                        // gives pixel 2000, row 1, column 80.
                        int pixIdx = (idx / 4);
                        int rows = pixIdx / bmpData1.Width;
                        int cols = pixIdx % bmpData1.Width;
                        if (rows < minY) { minY = rows; }
                        if (rows > maxY) { maxY = rows; }
                        if (cols < minX) { minX = cols; }
                        if (cols > maxX) { maxX = cols; }
                    }
                }

                if (minX <= maxX && minY <= maxY)
                {
                    // Adjust boundaries to avoid cutting off parts of the image
                    minX = (minX > 10) ? minX - 10 : 0;
                    minY = (minY > 10) ? minY - 10 : 0;
                    // Right and bottom edges clamp to the frame size, so the resulting width never
                    // runs past the frame.
                    maxX = (maxX + 14 < width) ? maxX + 14 : width;
                    maxY = (maxY + 14 < height) ? maxY + 14 : height;

                    currentFrame.UnlockBits(bmpData2);
                    previousFrame.UnlockBits(bmpData1);

                    return new Rectangle(minX, minY, maxX - minX, maxY - minY);
                }

                currentFrame.UnlockBits(bmpData2);
                previousFrame.UnlockBits(bmpData1);

                return Rectangle.Empty;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return Rectangle.Empty;
            }
        }

        public static Rectangle GetVirtualScreenBounds()
        {
            // Sums widths and heights across screens, matching the diagonal layout of GetScreens.
            int nn = GetScreenCount();

            int virtualWidth = 0;
            for (int i = 0; i < nn; i++)
            {
                var screen = LibX11.XScreenOfDisplay(_display, i);
                virtualWidth += LibX11.XWidthOfScreen(screen);
            }
            int virtualHeight = 0;
            for (int i = 0; i < nn; i++)
            {
                var screen = LibX11.XScreenOfDisplay(_display, i);

                virtualHeight += LibX11.XHeightOfScreen(screen);
            }
            // Return the virtual screen bounds as a rectangle
            return new Rectangle(0, 0, virtualWidth, virtualHeight);
        }

        public static Bitmap GetNextFrame(double width, double height, int selectedScreen)
        {
            try
            {
                // Wait sits inside the try, so if it throws, finally still calls Release.
                _screenCaptureLock.Wait();
                return GetX11Screen(width, height, selectedScreen);
            }
            catch (Exception)
            {
                // Calls Init again after a failure so the next frame has a display connection to
                // use.
                Init();
                return null;
            }
            finally
            {
                _screenCaptureLock.Release();
            }
        }

        private unsafe static Bitmap GetX11Screen(double width, double height, int selectedScreen)
        {
            var _bmp = new Bitmap((int)width, (int)height, PixelFormat.Format32bppArgb);

            var rootWindow = LibX11.XRootWindow(_display, selectedScreen);
            // Plane mask -1 takes all planes; format 2 is ZPixmap, one packed value per pixel.
            var image = LibX11.XGetImage(_display, rootWindow, 0, 0, (int)width, (int)height, -1, 2);

            var imageData = Marshal.PtrToStructure<LibX11.XImage>(image);
            var bitmapData = _bmp.LockBits(new Rectangle(0, 0, (int)width, (int)height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

            byte* bmpData = (byte*)bitmapData.Scan0.ToPointer();
            byte* imageDataPointer = (byte*)imageData.data.ToPointer();

            // Copies bytes straight across, which assumes the X image is 32 bits per pixel with no
            // row padding, the same as the bitmap.
            int pixelSize = System.Drawing.Image.GetPixelFormatSize(_bmp.PixelFormat) / 8;
            int size = (bitmapData.Height * bitmapData.Width) * pixelSize;
            for (int i = 0; i < size - pixelSize; i++)
            {
                bmpData[i] = imageDataPointer[i];
            }

            // Unlock the Bitmap's pixel data
            _bmp.UnlockBits(bitmapData);

            // Clean up any resources used by the captured image
            LibX11.XDestroyImage(image);

            return _bmp;

        }

        private static string ConvertJavaScriptKeyToX11Key(int key)
        {
            return null;
        }

        public static string StartProcessWithResults(string command, string arguments)
        {
            try
            {

                ProcessStartInfo Info = new ProcessStartInfo(command, arguments);
                Info.WindowStyle = ProcessWindowStyle.Hidden;
                Info.Verb = "RunAs";
                Info.UseShellExecute = false;
                Info.RedirectStandardOutput = true;

                Process process = Process.Start(Info);
                // Reads all of stdout before waiting, so the child cannot block on a full pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                return output;
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }
    }
}
