/*
 * Base SafeHandle for native context pointers that treats both zero and -1 as invalid; derived
 * types supply the release logic.
 */
using System.Runtime.InteropServices;

namespace welreTix.Support.UsbHub.Main;

public abstract class SafeContextHandle : SafeHandle
{
    protected SafeContextHandle(IntPtr pHandle, bool ownsHandle) :
        base(IntPtr.Zero, ownsHandle)
    {
        SetHandle(pHandle);
    }

    protected SafeContextHandle(IntPtr pHandleToOwn) : this(pHandleToOwn, true)
    {
    }

    public override bool IsInvalid => handle == IntPtr.Zero || handle == new IntPtr(-1);
}
