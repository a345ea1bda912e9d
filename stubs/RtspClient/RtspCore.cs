// Stand-in for the RTSP client core (outside code no registry serves) that 014's IotHelper uses:
// connection parameters, raw frames, payload-parser base, bit reader, authenticator base, errors.
using System;
using System.Net;

namespace welreTix.RemoteHelper.Classes.IotHelper.RtspClientCreator
{
    public class ConnectionParameters
    {
        public Uri ConnectionUri { get; }
        public NetworkCredential Credentials { get; }
        public RequiredTracks RequiredTracks { get; set; } = RequiredTracks.Video;
        public RtpTransportProtocol RtpTransport { get; set; } = RtpTransportProtocol.TCP;

        public ConnectionParameters(Uri connectionUri, NetworkCredential credentials)
        {
            ConnectionUri = connectionUri ?? throw new ArgumentNullException(nameof(connectionUri));
            Credentials = credentials ?? new NetworkCredential();
        }
    }

    public abstract class RawFrame
    {
        public DateTime Timestamp { get; }
        public ArraySegment<byte> FrameSegment { get; }
        public abstract FrameType Type { get; }

        protected RawFrame(DateTime timestamp, ArraySegment<byte> frameSegment)
        {
            Timestamp = timestamp;
            FrameSegment = frameSegment;
        }
    }

    /// <summary>
    /// The payloads of one RTP frame (packets up to the marker bit) as received.
    /// </summary>
    public class RawVideoFrame : RawFrame
    {
        public override FrameType Type => FrameType.Video;

        public RawVideoFrame(DateTime timestamp, ArraySegment<byte> frameSegment) : base(timestamp, frameSegment)
        {
        }
    }

    public class RtspClientException : Exception
    {
        public RtspClientException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    internal abstract class MediaPayloadParser : IMediaPayloadParser
    {
        private DateTime _baseTime = DateTime.MinValue;

        public Action<RawFrame> FrameGenerated { get; set; }

        public abstract void Parse(TimeSpan timeOffset, ArraySegment<byte> byteSegment, bool markerBit);

        public abstract void ResetState();

        protected DateTime GetFrameTimestamp(TimeSpan timeOffset)
        {
            if (_baseTime == DateTime.MinValue)
            {
                _baseTime = DateTime.UtcNow - timeOffset;
            }
            return _baseTime + timeOffset;
        }

        protected virtual void OnFrameGenerated(RawFrame frame)
        {
            FrameGenerated?.Invoke(frame);
        }
    }

    internal class AACCodecInfo
    {
        public byte[] ConfigBytes { get; set; } = Array.Empty<byte>();
        public int SizeLength { get; set; }
        public int IndexLength { get; set; }
        public int IndexDeltaLength { get; set; }
    }

    /// <summary>
    /// Reads numbers of any bit width, most significant bit first.
    /// </summary>
    internal class BitStreamReader
    {
        private ArraySegment<byte> _segment;
        private int _bitIndex;

        public void ReInitialize(ArraySegment<byte> segment)
        {
            _segment = segment;
            _bitIndex = 0;
        }

        /// <summary>
        /// Returns -1 when fewer than count bits remain.
        /// </summary>
        public int ReadBits(int count)
        {
            if (_bitIndex + count > _segment.Count * 8)
            {
                return -1;
            }
            int result = 0;
            for (int i = 0; i < count; i++, _bitIndex++)
            {
                int bit = (_segment.Array[_segment.Offset + _bitIndex / 8] >> (7 - _bitIndex % 8)) & 1;
                result = (result << 1) | bit;
            }
            return result;
        }
    }

    internal static class BigEndianConverter
    {
        public static int ReadUInt16(byte[] buffer, int offset)
        {
            return (buffer[offset] << 8) | buffer[offset + 1];
        }

        public static uint ReadUInt32(byte[] buffer, int offset)
        {
            return (uint)((buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3]);
        }
    }

    internal static class ArraySegmentExtensions
    {
        public static ArraySegment<byte> SubSegment(this ArraySegment<byte> segment, int offset)
        {
            return new ArraySegment<byte>(segment.Array, segment.Offset + offset, segment.Count - offset);
        }
    }

    internal abstract class Authenticator
    {
        public NetworkCredential Credentials { get; }

        protected Authenticator(NetworkCredential credentials)
        {
            Credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
        }

        public abstract string GetResponse(uint nonceCounter, string uri, string method, byte[] entityBodyBytes);
    }
}
