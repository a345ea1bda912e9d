/*
 * Carries one ICE candidate string with its SDP m-line index, its media id and a channel id.
 */
namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class NewIceCandidate
    {
        public string Candidate { get; set; }

        public int SdpMlineindex { get; set; }

        public string SdpMid { get; set; }

        public int ChannelId { get; set; }
    }
}
