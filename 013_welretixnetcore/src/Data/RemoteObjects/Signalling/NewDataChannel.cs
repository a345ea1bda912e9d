/*
 * Announces a data channel by its integer id and label, with its SignallingEnum.DataChannelType.
 */
using welreTix.netcore.Enum;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class NewDataChannel
    {
        public int Id { get; set; }

        public string Label { get; set; }

        public SignallingEnum.DataChannelType Type { get; set; }
    }
}
