using System.Runtime.InteropServices;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.MarshalObject.User32
{
    /// <summary>
    /// A rectangle of the screen as user32 gives it (RECT).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
