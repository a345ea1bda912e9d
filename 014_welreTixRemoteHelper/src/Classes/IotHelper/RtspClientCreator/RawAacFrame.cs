/*
 * AAC audio frame that keeps the codec configuration bytes alongside the frame data.
 */
namespace welreTix.RemoteHelper.Classes.IotHelper.RtspClientCreator
{
    public class RawAACFrame : RawAudioFrame
    {
        public ArraySegment<byte> ConfigSegment { get; }
        public RawAACFrame(DateTime timestamp, ArraySegment<byte> frameBytes, ArraySegment<byte> configSegment)
            : base(timestamp, frameBytes)
        {
            ConfigSegment = configSegment;
        }
    }
}
