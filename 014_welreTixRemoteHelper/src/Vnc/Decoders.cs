/*
 * Decodes RFB rectangle encodings into the Framebuffer's int pixel array. CopyRectDecoder moves a
 * region that is already in the framebuffer to a new position. RawDecoder reads every pixel of a
 * rectangle through a PixelReader and stores it. PixelReader8, 16 and 32 turn 1, 2 or 4 wire bytes
 * into red, green and blue, using the framebuffer's colour map or its PixelFormat shift and max
 * fields, and pass them to PackPixel. Each decoder reads its payload straight from the serializer,
 * so the serializer must be positioned at that rectangle's data.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;


namespace welreTix.RemoteHelper.Vnc
{
    public class CopyRectDecoder : BaseDecoder
    {
        public CopyRectDecoder(Framebuffer framebuffer, RfbSerializer rfbSerializer) : base(framebuffer, rfbSerializer) { }

        public override void Decode(Rectangle r)
        {
            // The source X and Y are read before validation, so the stream advances even when the
            // rectangle is then rejected.
            Point point = new Point()
            {
                X = Serializer.ReadUInt16(),
                Y = Serializer.ReadUInt16()
            };

            // Rejects any rectangle whose source or destination would leave the framebuffer, and
            // any rectangle with no area. A rejected rectangle copies nothing and raises no error.
            if (r.Width <= 0 || r.Height <= 0 || r.X < 0 || r.Y < 0
                || point.X + r.Width > Framebuffer.Width || point.Y + r.Height > Framebuffer.Height
                || r.X + r.Width > Framebuffer.Width || r.Y + r.Height > Framebuffer.Height)
            {
                return;
            }

            // Buffer.BlockCopy counts in bytes while PixelData holds ints, so every offset and
            // length is multiplied by 4. For example, with a width of 800 and source (10,20), row
            // 1 starts at 4*(10+21*800) = 67240.
            int rowLengthInBytes = r.Width * 4;
            // All source rows are copied out before any row is written back, so overlapping source
            // and destination regions do not overwrite rows that have not yet been read.
            var tempBuffer = new Byte[r.Width * r.Height * 4];

            for (int y = 0; y < r.Height; y++)
            {
                int sourceStartIndex = 4 * (point.X + (point.Y + y) * Framebuffer.Width);
                int destStartIndex = 4 * y * r.Width;
                Buffer.BlockCopy(Framebuffer.PixelData, sourceStartIndex, tempBuffer, destStartIndex, rowLengthInBytes);
            }

            for (int y = 0; y < r.Height; y++)
            {
                int sourceStartIndex = 4 * y * r.Width;
                int destStartIndex = 4 * (r.X + (r.Y + y) * Framebuffer.Width);
                Buffer.BlockCopy(tempBuffer, sourceStartIndex, Framebuffer.PixelData, destStartIndex, rowLengthInBytes);
            }
        }
    }

    public sealed class PixelReader16 : PixelReader
    {
        public PixelReader16(Framebuffer framebuffer, RfbSerializer rfbSerializer) : base(framebuffer, rfbSerializer) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int ReadPixel()
        {
            byte[] pixelData = Serializer.ReadBytes(2);
            // The two wire bytes are read little-endian.
            ushort Value = (ushort)(pixelData[0] | (pixelData[1] << 8));
            PixelFormat PixelFormat = Framebuffer.PixelFormat;

            // The fixed shifts widen 5-bit red and blue and 6-bit green to 8 bits. Blue is taken
            // from bit 0 without BlueShift.
            byte red = (byte)(((Value >> PixelFormat.RedShift) & PixelFormat.RedMax) << 3);
            byte green = (byte)(((Value >> PixelFormat.GreenShift) & PixelFormat.GreenMax) << 2);
            byte blue = (byte)(((Value ) & PixelFormat.BlueMax) << 3);

            // The top bits are copied into the low bits so full intensity stays full. For example,
            // red 31 gives 248|7 = 255, and green 63 gives 252|3 = 255.
            red |= (byte)((Value >> (PixelFormat.RedShift) & PixelFormat.RedMax) >> 2);
            green |= (byte)((Value >> (PixelFormat.GreenShift) & PixelFormat.GreenMax) >> 4);
            blue |= (byte)((Value & PixelFormat.BlueMax) >> 2);


            return PackPixel(red, green, blue);
        }

    }

    public sealed class PixelReader32 : PixelReader
    {
        public PixelReader32(Framebuffer framebuffer, RfbSerializer rfbSerializer) : base(framebuffer, rfbSerializer) { }

        public override int ReadPixel()
        {
            byte[] pixelData = Serializer.ReadBytes(4);
            // The four wire bytes are assembled little-endian.
            int Value = (pixelData[0] | (pixelData[1] << 8) | (pixelData[2] << 16) | (pixelData[3] << 24));

            var fb = this.Framebuffer;
            var pf = fb.PixelFormat;
            // The unsigned shift keeps a set top bit from spreading into the channel when the
            // shift is 24. The values are masked but not scaled, so they span 0–255 only when each
            // max is 255.
            byte red = (byte)((Value >>> pf.RedShift) & pf.RedMax);
            byte green = (byte)((Value >>> pf.GreenShift) & pf.GreenMax);
            byte blue = (byte)((Value >>> pf.BlueShift) & pf.BlueMax);

            return PackPixel(red, green, blue);
        }
    }


    public sealed class PixelReader8 : PixelReader
    {
        public PixelReader8(Framebuffer framebuffer, RfbSerializer rfbSerializer) : base(framebuffer, rfbSerializer) { }

        public override int ReadPixel()
        {
            // The byte indexes the 256-entry colour map. Each UInt16 entry keeps only its low 8
            // bits after the cast, so 0x1234 becomes 0x34.
            var value = Serializer.ReadByte();
            return PackPixel(
            (byte)Framebuffer.ColorMap[value, 0],
            (byte)Framebuffer.ColorMap[value, 1],
            (byte)Framebuffer.ColorMap[value, 2]);
        }
    }


    public class RawDecoder : BaseDecoder
    {
        public RawDecoder(Framebuffer framebuffer, RfbSerializer rfbSerializer) : base(framebuffer, rfbSerializer) { }

        /// <summary>
        /// Pixels arrive row by row, left to right, and pixelId is the index where the row starts.
        /// Pixels that fall outside the framebuffer are read and discarded. Any exception is written
        /// to the console and rethrown.
        /// </summary>
        public override void Decode(Rectangle r)
        {
            try
            {
                for (int y = 0; y < r.Height; y++)
                {
                    // For rows outside the framebuffer, pixelId can fall outside PixelData. It is
                    // used only after the bounds check below passes.
                    int pixelId = r.X + (y + r.Y) * Framebuffer.Width;

                    for (int x = 0; x < r.Width; x++)
                    {
                        // Each pixel is read even when it is discarded, so the serializer ends at
                        // the next rectangle's data.
                        int pixel = PixelReader.ReadPixel();
                        if (r.X + x >= 0 && r.X + x < Framebuffer.Width && r.Y + y >= 0 && r.Y + y < Framebuffer.Height)
                            Framebuffer.PixelData[x + pixelId] = pixel;
                    }
                }
            }catch(Exception ex)
            {
                Console.WriteLine("ex message "+ex.Message);
                throw;
            }
        }
    }
}
