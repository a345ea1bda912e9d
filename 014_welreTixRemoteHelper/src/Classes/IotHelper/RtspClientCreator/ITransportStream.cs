namespace welreTix.RemoteHelper.Classes.IotHelper.RtspClientCreator;

internal interface ITransportStream
{
    /// <summary>
    /// Honour the segment's Offset and Count, because the underlying array may be larger.
    /// </summary>
    void Process(ArraySegment<byte> payloadSegment);
}
