/*
 * Base for RFB messages. It stores the message type byte, which is fixed at construction and
 * marked as member 0.
 */
namespace welreTix.RemoteHelper.Vnc
{
    public abstract class MessageBase
    {
        [MessageMember(0)]
        public byte MessageType { get; private set; }

        public MessageBase(byte messageType)
        {
            this.MessageType = messageType;
        }
    }
}
