using System;
using System.Runtime.InteropServices;

namespace welreTix.client.Win10SDK
{
    /// <summary>
    /// The native PROPVARIANT layout: the type tag, three reserved words and the value union.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PROPVARIANT
    {
        public ushort vt;
        public ushort wReserved1;
        public ushort wReserved2;
        public ushort wReserved3;
        public IntPtr unionmember;
        public IntPtr unionmember2;
    }
}
