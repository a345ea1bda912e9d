/*
 * Splits one RFC 3640 RTP payload into AAC access units. The payload holds a 16-bit bit length of
 * the AU-header section, then the headers, which are read with a bit reader, then the frames back
 * to back. Each frame becomes a RawAACFrame carrying the stream config bytes and is passed on
 * through OnFrameGenerated.
 */
namespace welreTix.RemoteHelper.Classes.IotHelper.RtspClientCreator
{
    /// <summary>
    /// Parses a RFC3640 message payload to extract codec frames.
    /// wikipedia.org/wiki/MPEG-4_Part_14
    /// </summary>
    internal class AACAudioPayloadParser : MediaPayloadParser
    {
        private readonly AACCodecInfo _codecInfo;
        private readonly BitStreamReader _bitStreamReader=new BitStreamReader();
        public AACAudioPayloadParser(AACCodecInfo codecInfo)
        {
            _codecInfo=codecInfo ?? throw new ArgumentNullException(nameof(codecInfo));
        }

        public override void Parse(TimeSpan timeOffset, ArraySegment<byte> byteSegment, bool markerBit)
        {
            if (byteSegment.Array == null || byteSegment.Count < 2)
                return;

            int auHeadersLength = BigEndianConverter.ReadUInt16(byteSegment.Array,byteSegment.Offset);
            // Rounds the header bit length up to whole bytes: 16 bits gives 2 bytes and 13 bits
            // also gives 2.
            int auHeadersCount = (auHeadersLength+7) / 8;

            int combinedAuHeaderLength= _codecInfo.SizeLength+_codecInfo.IndexLength;

            int remainingHeaderLength= auHeadersLength-combinedAuHeaderLength;
            if(remainingHeaderLength < 0 || combinedAuHeaderLength <= 0)
                return;
            // The first header holds a size plus the full index, and each later one a size plus an
            // index delta. With SizeLength 13, IndexLength 3, IndexDeltaLength 3 and 32 header
            // bits: 32-16=16, 16/16=1, so 2 headers.
            int totalHeaderCount= 1+(remainingHeaderLength/(_codecInfo.SizeLength + _codecInfo.IndexDeltaLength));

            _bitStreamReader.ReInitialize(byteSegment.SubSegment(2));

            int segmentEnd = byteSegment.Offset + byteSegment.Count;
            int dataOffset = byteSegment.Offset + 2 + auHeadersCount;
            if (dataOffset > segmentEnd)
                return;

            for(int i=0;i< totalHeaderCount;++i)
            {
                int fragmentSize = _bitStreamReader.ReadBits(_codecInfo.SizeLength);

                if (i == 0)
                    _bitStreamReader.ReadBits(_codecInfo.IndexLength);
                else if(_codecInfo.IndexDeltaLength != 0)
                    _bitStreamReader.ReadBits(_codecInfo.IndexDeltaLength);

                // Stops at a size that would run past the payload, keeping the frames already
                // emitted.
                if (fragmentSize < 0 || fragmentSize > segmentEnd - dataOffset)
                    break;

                // The frame is a view over the packet's own array.
                var arraySegment = new ArraySegment<byte>(byteSegment.Array, dataOffset, fragmentSize);
                var rawFrame = new RawAACFrame(GetFrameTimestamp(timeOffset), arraySegment, new ArraySegment<byte>(_codecInfo.ConfigBytes));
                OnFrameGenerated(rawFrame);
                dataOffset += fragmentSize;
            }
        }

        /// <summary>
        /// No state is kept between packets, so there is nothing to reset.
        /// </summary>
        public override void ResetState() { }
    }
}
