using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.HardwareMaster.Storages
{
    /// <summary>
    /// Control calls to storage devices.
    /// </summary>
    public static class StorageInformation
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(SafeFileHandle hDevice, uint dwIoControlCode, IntPtr lpInBuffer, int nInBufferSize,
            IntPtr lpOutBuffer, int nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);
    }
}
