/*
 * Base for audio frames; fixes Type to Audio and passes timestamp and bytes on to RawFrame.
 */
namespace welreTix.RemoteHelper.Classes.IotHelper.RtspClientCreator
{
    public abstract class RawAudioFrame : RawFrame
    {
        public override FrameType Type => FrameType.Audio;
        protected RawAudioFrame(DateTime timestamp, ArraySegment<byte> frameSegment)
            : base(timestamp, frameSegment)
        {
        }
    }
}
