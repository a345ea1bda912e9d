/*
 * Describes one changed image region and serializes it into a 16-byte block of four 32-bit
 * integers.
 */
using System;
using System.Linq;
using System.Text;

namespace welreTix.RemoteHelper.CompressionHelper
{
    public class ImageBlockDifference
    {
        public byte[] GetRechtangle()
        {
            byte[] block = new byte[16];
            var x = BitConverter.GetBytes(this.XPosition);
            var y = BitConverter.GetBytes(this.YPosition);
            var width = BitConverter.GetBytes(this.Width);
            var height = BitConverter.GetBytes(this.Height);
            // BitConverter uses the machine byte order, so on little-endian hosts reversing gives
            // big-endian; X=1 becomes 00 00 00 01.
            Array.Reverse(x);
            Array.Reverse(y);
            Array.Reverse(width);
            Array.Reverse(height);

            // Layout: bytes 0-3 hold X, 4-7 Y, 8-11 width and 12-15 height.
            Buffer.BlockCopy(x,0, block, 0, 4);
            Buffer.BlockCopy(y, 0, block, 4, 4);
            Buffer.BlockCopy(width, 0, block, 8, 4);
            Buffer.BlockCopy(height, 0, block, 12, 4);
            return block;
        }

        public int XPosition { get; set; }
        public int YPosition { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
