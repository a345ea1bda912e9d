/*
 * Holds a set of rectangles and an optional new size.
 */
using System.Drawing;

namespace welreTix.RemoteHelper.VncClient.Rfb;

public class RechtsKVM
{
    public Rectangle[] Rechts { get;  set; }
    public Rectangle? NewSize { get; set; }
}
