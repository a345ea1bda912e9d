/*
 * Holds the client's copy of the remote screen. It stores a width-by-height array of packed pixels
 * in row-major order, the PixelFormat used to read incoming pixels, and a 256-entry colour map for
 * indexed colour. UpdateColorMap copies a received ColorMapEntries block into the map, starting at
 * its FirstColour.
 */
using System;
using System.Drawing.Imaging;


namespace welreTix.RemoteHelper.Vnc
{
    public class Framebuffer
    {
        public string Name { get; set; }
        public int[] PixelData { get; private set; }
        public UInt16 Width { get; set; }
        public UInt16 Height { get; set; }
        public PixelFormat PixelFormat { get; private set; }

        public UInt16[,] ColorMap { get; private set; } = new UInt16[256, 3];

        public Framebuffer(UInt16 width, UInt16 height, PixelFormat pixelFormat)
        {
            this.Width = width;
            this.Height = height;
            this.PixelFormat = pixelFormat ?? throw new ArgumentNullException("pixelFormat");
            // PixelData is sized once here. Later changes to Width or Height leave it at this
            // size.
            this.PixelData = new Int32[width * height];
        }

        public void UpdateColorMap(ColorMapEntries map)
        {
            if (map == null)
                throw new ArgumentNullException("map");

            // Clamps the count to the map's 256 slots. For example, FirstColour 250 with 10
            // entries writes only 250–255. If FirstColour is above 256, the count is negative and
            // nothing is written.
            int count = Math.Min(map.Map.GetLength(0), this.ColorMap.GetLength(0) - map.FirstColour);
            for (int i = 0; i < count; i++)
            {
                this.ColorMap[map.FirstColour + i, 0] = map.Map[i, 0];
                this.ColorMap[map.FirstColour + i, 1] = map.Map[i, 1];
                this.ColorMap[map.FirstColour + i, 2] = map.Map[i, 2];
            }
        }
    }

    public class ColorMapEntries
    {
        public UInt16 FirstColour { get; set; }
        public UInt16[,] Map { get; set; }
    }
}
