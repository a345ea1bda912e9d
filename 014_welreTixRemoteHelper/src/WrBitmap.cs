/*
 * Pairs a byte buffer with the rectangle it belongs to.
 */
using System.Drawing;

namespace welreTix.RemoteHelper;
public class WrBitmap
{
    public byte[] Data { get; set; }
    public Rectangle Recht { get; set; }
}
