using System.Runtime.InteropServices;

namespace welreTix.RemoteHelper.Marshalled;

public static class User32
{
    [DllImport("user32.dll", SetLastError = true)]
    public static extern bool LockWorkStation();
}
