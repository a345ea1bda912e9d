/*
 * Reports each bitmap's estimated unmanaged memory, four bytes per pixel, to the garbage
 * collector, and later withdraws it.
 */
using System;
using System.Drawing;

namespace welreTix.remote.NewData;

internal class MemAwareMap
{
    public void AInitSize(Bitmap bitmap)
    {
        // The long literal keeps the product 64-bit, so a 1000x1000 bitmap adds 4,000,000 bytes.
        GC.AddMemoryPressure(4L * bitmap.Height * bitmap.Width);
    }
    public void RemoveSize(Bitmap bitmap)
    {
        // Pass a bitmap of the same size as the one given to AInitSize, so the amount removed
        // matches the amount added.
        GC.RemoveMemoryPressure(4L * bitmap.Height * bitmap.Width);
    }

}
