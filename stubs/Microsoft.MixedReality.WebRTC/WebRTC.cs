// Stands for the MixedReality WebRTC library (Microsoft.MixedReality.WebRTC): the types the
// agent's signalling objects name, without a WebRTC engine behind them.
namespace Microsoft.MixedReality.WebRTC
{
    /// <summary>
    /// State of the ICE connection of a peer connection.
    /// </summary>
    public enum IceConnectionState
    {
        New = 0,
        Checking = 1,
        Connected = 2,
        Completed = 3,
        Failed = 4,
        Disconnected = 5,
        Closed = 6
    }

    /// <summary>
    /// State of the ICE candidate gathering of a peer connection.
    /// </summary>
    public enum IceGatheringState
    {
        New = 0,
        Gathering = 1,
        Complete = 2
    }

    /// <summary>
    /// A data channel of a peer connection.
    /// </summary>
    public class DataChannel
    {
        /// <summary>
        /// State of a data channel.
        /// </summary>
        public enum ChannelState
        {
            Connecting = 0,
            Open = 1,
            Closing = 2,
            Closed = 3
        }

        public string Label { get; set; }

        public ChannelState State { get; set; } = ChannelState.Connecting;
    }

    /// <summary>
    /// A WebRTC peer connection.
    /// </summary>
    public class PeerConnection
    {
        public IceConnectionState IceState { get; set; } = IceConnectionState.New;

        public IceGatheringState IceGatheringState { get; set; } = IceGatheringState.New;
    }
}
