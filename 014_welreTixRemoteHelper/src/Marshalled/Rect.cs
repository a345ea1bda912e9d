using System.Runtime.InteropServices;

namespace welreTix.RemoteHelper.Marshalled;

/// <summary>
/// Win32 RECT.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct Rect
{
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;
}
