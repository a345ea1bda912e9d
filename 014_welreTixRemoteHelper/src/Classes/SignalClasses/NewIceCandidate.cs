/*
 * Carries one ICE candidate line with its media line index, media id and channel id.
 */
namespace welreTix.RemoteHelper.Classes.SignalClasses
{
    public class NewIceCandidate
    {
        public string Candidate { get; set; }
        public int SdpMlineindex { get; set; }
        public string SdpMid { get; set; }
        public int ChannelId { get; set; }
    }
}
