/*
 * Holds one captured frame as a managed bitmap plus an optional X11 image, with a sent flag.
 */
using static welreTix.RemoteHelper.Marshalled.LinuxMarshalled.LibX11;
using System.Drawing;

namespace welreTix.RemoteHelper.Classes
{
    public class BitmapChanger
    {
        public bool IsSended { get; set; }

        public Bitmap CreatedBitmap { get; set; }

        public XImage? CreatedLinuxBitmap { get; set; }
    }
}
