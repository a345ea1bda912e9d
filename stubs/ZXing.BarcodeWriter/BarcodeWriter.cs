// Stand-in for ZXing's non-generic BarcodeWriter of the Windows compatibility binding (Bitmap
// output; no registry serves that binding): a thin class over ZXing.Net's BarcodeWriter<T>
// with a renderer that draws the bit matrix into a System.Drawing.Bitmap.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing.Windows.Compatibility
{
    public class BarcodeWriter : BarcodeWriter<Bitmap>
    {
        public BarcodeWriter()
        {
            Renderer = new BitmapRenderer();
        }
    }

    public class BitmapRenderer : IBarcodeRenderer<Bitmap>
    {
        public Color Foreground { get; set; } = Color.Black;

        public Color Background { get; set; } = Color.White;

        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content)
        {
            return Render(matrix, format, content, null);
        }

        public Bitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            int width = matrix.Width;
            int height = matrix.Height;
            var pixels = new int[width * height];
            int foreground = Foreground.ToArgb();
            int background = Background.ToArgb();
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    pixels[y * width + x] = matrix[x, y] ? foreground : background;
                }
            }

            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(pixels, y * width, data.Scan0 + y * data.Stride, width);
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }
    }
}
