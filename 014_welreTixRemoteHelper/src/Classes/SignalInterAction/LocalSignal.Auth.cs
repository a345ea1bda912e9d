using System;
using System.Runtime.InteropServices;

namespace welreTix.RemoteHelper.Classes.SignalInterAction
{
    public partial class LocalSignal
    {
        /// <summary>
        /// True when this device can check a user's credentials: always on Windows, on Linux when
        /// PAM (PemLib) is present.
        /// </summary>
        private bool CanAuth()
        {
            return !OperatingSystem.IsLinux() || NativeLibrary.TryLoad("libpam.so.0", out _);
        }
    }
}
