namespace welreTix.RemoteHelper.Classes.IotHelper.RtspClientCreator;

/// <summary>
/// Interface for RTP packet payload parsers.
/// Provide parsing of payload only without any packet headers.
/// </summary>
internal interface IMediaPayloadParser
{
    /// <summary>
    /// This action is fired by parser when raw frame is generated.
    /// </summary>
    Action<RawFrame> FrameGenerated { get; set; }

    /// <summary>
    /// Parse pre-extracted media (video/audio) payload and fire decoded video/audio frames.
    /// </summary>
    /// <param name="timeOffset">
    /// Time offset of the payload. Mostly RTP packet timestamp divide by appropriate rate frequency.
    /// </param>
    /// <param name="byteSegment">
    /// Payload bytes. Payload without padding and offset.
    /// </param>
    /// <param name="markerBit">
    /// Marker bit extracted from RTP packet. Depends on payload type video or audio, 
    /// meaning and usage of this bit is different. Please refer to RTP RFC for information.
    /// </param>
    void Parse(TimeSpan timeOffset, ArraySegment<byte> byteSegment, bool markerBit);

    /// <summary>
    /// Reset internal parser state.
    /// </summary>
    void ResetState();
}
