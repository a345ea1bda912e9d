using System;
using System.Buffers.Binary;
using System.IO;

namespace welreTix.RemoteHelper.Vnc
{
    /// <summary>
    /// Reads the RFB wire format from the server stream; multi-byte numbers are big-endian.
    /// </summary>
    public class RfbSerializer
    {
        private readonly Stream _stream;

        public RfbSerializer(Stream stream)
        {
            _stream = stream ?? throw new ArgumentNullException("stream");
        }

        public byte ReadByte()
        {
            return ReadBytes(1)[0];
        }

        public UInt16 ReadUInt16()
        {
            return BinaryPrimitives.ReadUInt16BigEndian(ReadBytes(2));
        }

        /// <summary>
        /// Blocks until count bytes arrived; a closed stream throws VncException.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new VncException("Connection closed by the server");
                }
                read += n;
            }
            return buffer;
        }
    }

    /// <summary>
    /// Pixel layout the server sends (RFB PIXEL_FORMAT).
    /// </summary>
    public class PixelFormat
    {
        public byte BitsPerPixel { get; set; }
        public byte Depth { get; set; }
        public bool BigEndian { get; set; }
        public bool TrueColour { get; set; }
        public UInt16 RedMax { get; set; }
        public UInt16 GreenMax { get; set; }
        public UInt16 BlueMax { get; set; }
        public byte RedShift { get; set; }
        public byte GreenShift { get; set; }
        public byte BlueShift { get; set; }
    }

    /// <summary>
    /// Client-to-server message types of RFB.
    /// </summary>
    public enum MessageTypes : byte
    {
        SetPixelFormat = 0,
        SetEncodings = 2,
        FramebufferUpdateRequest = 3,
        KeyEvent = 4,
        PointerEvent = 5,
        ClientCutText = 6
    }

    /// <summary>
    /// Order of a member in its message on the wire.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MessageMemberAttribute : Attribute
    {
        public int Index { get; private set; }

        public MessageMemberAttribute(int index)
        {
            Index = index;
        }
    }

    /// <summary>
    /// Reads the pixels of one rectangle in the framebuffer's pixel format.
    /// </summary>
    public abstract class PixelReader
    {
        protected Framebuffer Framebuffer { get; private set; }
        protected RfbSerializer Serializer { get; private set; }

        protected PixelReader(Framebuffer framebuffer, RfbSerializer rfbSerializer)
        {
            Framebuffer = framebuffer;
            Serializer = rfbSerializer;
        }

        public abstract int ReadPixel();

        /// <summary>
        /// Opaque 32-bit ARGB, as a Format32bppArgb bitmap holds it.
        /// </summary>
        protected static int PackPixel(byte red, byte green, byte blue)
        {
            return (0xFF << 24) | (red << 16) | (green << 8) | blue;
        }
    }

    /// <summary>
    /// Decodes one encoding of a FramebufferUpdate rectangle into the framebuffer.
    /// </summary>
    public abstract class BaseDecoder
    {
        protected Framebuffer Framebuffer { get; private set; }
        protected RfbSerializer Serializer { get; private set; }
        protected PixelReader PixelReader { get; private set; }

        protected BaseDecoder(Framebuffer framebuffer, RfbSerializer rfbSerializer)
        {
            Framebuffer = framebuffer;
            Serializer = rfbSerializer;
            switch (framebuffer.PixelFormat.BitsPerPixel)
            {
                case 8:
                    PixelReader = new PixelReader8(framebuffer, rfbSerializer);
                    break;
                case 16:
                    PixelReader = new PixelReader16(framebuffer, rfbSerializer);
                    break;
                case 32:
                    PixelReader = new PixelReader32(framebuffer, rfbSerializer);
                    break;
                default:
                    throw new VncException("Unsupported bits per pixel: " + framebuffer.PixelFormat.BitsPerPixel);
            }
        }

        public abstract void Decode(System.Drawing.Rectangle r);
    }
}
