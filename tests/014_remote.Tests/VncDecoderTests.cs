using System.Drawing;
using welreTix.RemoteHelper.Vnc;

namespace welreTix.Tests.Remote;

public class VncDecoderTests
{
    private static readonly PixelFormat Rgb888 = new PixelFormat { BitsPerPixel = 32, Depth = 24, TrueColour = true, RedMax = 255, GreenMax = 255, BlueMax = 255, RedShift = 16, GreenShift = 8, BlueShift = 0 };

    [Fact]
    public void Raw32ThenCopyRect_PutTheServersPixelsInPlace()
    {
        var framebuffer = new Framebuffer(4, 2, Rgb888);
        // Raw rectangle x=1,y=0 2x2: four little-endian pixels 0x00RRGGBB.
        byte[] raw = { 0x40, 0x80, 0xFF, 0x00, 0x01, 0x02, 0x03, 0x00, 0x10, 0x20, 0x30, 0x00, 0xAA, 0xBB, 0xCC, 0x00 };
        new RawDecoder(framebuffer, new RfbSerializer(new MemoryStream(raw))).Decode(new Rectangle(1, 0, 2, 2));

        Assert.Equal(unchecked((int)0xFFFF8040), framebuffer.PixelData[1]);
        Assert.Equal(unchecked((int)0xFF030201), framebuffer.PixelData[2]);
        Assert.Equal(unchecked((int)0xFF302010), framebuffer.PixelData[5]);
        Assert.Equal(unchecked((int)0xFFCCBBAA), framebuffer.PixelData[6]);
        Assert.Equal(0, framebuffer.PixelData[0]);

        // CopyRect: source point (1,0) big-endian, copied one to the right, overlapping itself.
        new CopyRectDecoder(framebuffer, new RfbSerializer(new MemoryStream(new byte[] { 0, 1, 0, 0 }))).Decode(new Rectangle(2, 0, 2, 2));

        Assert.Equal(new[] { 0, unchecked((int)0xFFFF8040), unchecked((int)0xFFFF8040), unchecked((int)0xFF030201) }, framebuffer.PixelData.Take(4));
        Assert.Equal(unchecked((int)0xFFCCBBAA), framebuffer.PixelData[7]);
    }

    [Fact]
    public void Raw16_WidensFiveSixFiveToFullRange()
    {
        var rgb565 = new PixelFormat { BitsPerPixel = 16, Depth = 16, TrueColour = true, RedMax = 31, GreenMax = 63, BlueMax = 31, RedShift = 11, GreenShift = 5, BlueShift = 0 };
        var framebuffer = new Framebuffer(2, 1, rgb565);
        // 0xF800 pure red, 0x07FF green and blue at their maxima.
        new RawDecoder(framebuffer, new RfbSerializer(new MemoryStream(new byte[] { 0x00, 0xF8, 0xFF, 0x07 }))).Decode(new Rectangle(0, 0, 2, 1));

        Assert.Equal(unchecked((int)0xFFFF0000), framebuffer.PixelData[0]);
        Assert.Equal(unchecked((int)0xFF00FFFF), framebuffer.PixelData[1]);
    }

    [Fact]
    public void Raw32PastTheRightEdge_ReadsAllItsPixels_AndDrawsTheVisibleOnes()
    {
        var framebuffer = new Framebuffer(2, 1, Rgb888);
        // Raw rectangle x=1,y=0 3x1 on a 2x1 framebuffer: only its first pixel lies inside.
        var stream = new MemoryStream(new byte[] { 0x01, 0x02, 0x03, 0x00, 0x04, 0x05, 0x06, 0x00, 0x07, 0x08, 0x09, 0x00 });
        new RawDecoder(framebuffer, new RfbSerializer(stream)).Decode(new Rectangle(1, 0, 3, 1));

        Assert.Equal(new[] { 0, unchecked((int)0xFF030201) }, framebuffer.PixelData);
        Assert.Equal(12, stream.Position);
    }
}
