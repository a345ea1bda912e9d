using System;
using System.Linq;
using System.Runtime.InteropServices;



namespace welreTix.client.Win10SDK
{
    /// <summary>
    /// Holds at most one native allocation at a time: each SetValue first clears the previous value
    /// so the old CoTaskMem block is released before a new one is stored.
    /// </summary>
    class PropVariantHelper
    {
        /// <summary>
        /// The wrapped PropVariant
        /// </summary>
        private PROPVARIANT variant;

        /// <summary>
        /// Gets the Wrapped Propvariant, for use with native methods.
        /// </summary>
        public PROPVARIANT Propvariant { get { return variant; } }

        /// <summary>
        /// The type of the Wrapped PropVariant
        /// </summary>
        public VarEnum VarType
        {
            get
            {
                // The raw ushort is cast as is, so a value with no VarEnum name comes back as an
                // unnamed enum value.
                return (VarEnum)variant.vt;
            }
            set
            {
                // Changes only the type tag, not the union contents, so the pointer is then read
                // by the native side as the new type.
                variant.vt = (ushort)value;
            }
        }

        /// <summary>
        /// Sets the value of the wrapped PropVariant to the specified value.
        /// </summary>
        /// <param name="value">The value to set the wrapped PropVariant to</param>
        public void SetValue(Guid value)
        {

            // Clear out any previous value
            NativeMethods.PropVariantClear(ref variant);

            // Extract the byte[] from the guid
            byte[] guidBytes = value.ToByteArray();

            // GUIDs are in VT_CLSID
            variant.vt = (ushort)System.Runtime.InteropServices.VarEnum.VT_CLSID;

            // Allocate __ptr in the union
            variant.unionmember = Marshal.AllocCoTaskMem(guidBytes.Length);

            // Populate __ptr with the Guid
            Marshal.Copy(guidBytes, 0, variant.unionmember, guidBytes.Length);
        }

        /// <summary>
        /// Sets the value of the wrapped PropVariant to the specified value.
        /// </summary>
        /// <param name="val">The value to set the wrapped PropVariant to</param>
        public void SetValue(string val)
        {
            // Clear out any previous value
            NativeMethods.PropVariantClear(ref variant);

            // VT_LPWSTR - Unicode (UTF-16LE, 2 bytes per char)
            variant.vt = (ushort)System.Runtime.InteropServices.VarEnum.VT_LPWSTR;
            // StringToCoTaskMemUni allocates with the COM task allocator, so the PropVariantClear
            // at the start of the next SetValue can free it; a null string yields a zero pointer.
            variant.unionmember = Marshal.StringToCoTaskMemUni(val);
        }

        /// <summary>
        /// Native Win32 Methods
        /// </summary>
        static class NativeMethods
        {
            /// <summary>
            /// Frees the value held by a PropVariant and resets it.
            /// </summary>
            /// <param name="pvar">The pvar.</param>
            [DllImport("Ole32.dll", EntryPoint = "PropVariantClear", PreserveSig = false)]
            internal static extern void PropVariantClear(
                [In, Out] ref PROPVARIANT pvar);
        }
    }
}
