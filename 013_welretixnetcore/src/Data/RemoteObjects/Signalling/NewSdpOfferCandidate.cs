/*
 * Carries an SDP description and its type for one channel, together with a list of ICE candidates
 * for that channel.
 */
using System.Collections.Generic;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class NewSdpOfferCandidate
    {
        public string Type { get; set; }

        public string Sdp { get; set; }

        public int ChannelId { get; set; }

        public List<NewIceCandidate> Candidates { get; set; }
    }
}
