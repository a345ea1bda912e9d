/*
 * Exposes a native address for an object and frees the pin only when this instance created it. A
 * GCHandle argument yields its pinned address, and an IntPtr is used as is. Any other object is
 * pinned here. A null argument leaves Handle at IntPtr.Zero.
 */
using System.Runtime.InteropServices;

namespace welreTix.Support.UsbHub.Main;

public class PinnedHandle : IDisposable
{
    private IntPtr handle = IntPtr.Zero;
    private bool isGCHandleOwner = false;
    private GCHandle mGCHandle;
    private bool disposed;

    public PinnedHandle(object objectToPin)
    {
        if (objectToPin == null) return;
        if (objectToPin is GCHandle)
        {
            mGCHandle = (GCHandle)objectToPin;
            handle = mGCHandle.AddrOfPinnedObject();
        }
        else if (objectToPin is IntPtr)
        {
            handle = (IntPtr)objectToPin;
        }
        else
        {
            mGCHandle = GCHandle.Alloc(objectToPin, GCHandleType.Pinned);
            handle = mGCHandle.AddrOfPinnedObject();
            isGCHandleOwner = true;
        }
    }

    public IntPtr Handle { get { return handle; } }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            // Only a handle allocated by the constructor is freed; a GCHandle or IntPtr that was
            // passed in stays with the caller. After disposal of an owned pin, Handle reads
            // IntPtr.Zero.
            if (isGCHandleOwner && handle != IntPtr.Zero)
            {
                isGCHandleOwner = false;
                handle = IntPtr.Zero;
                mGCHandle.Free();
            }
            disposed = true;
        }
    }

    ~PinnedHandle()
    {
        Dispose(false);
    }
}
