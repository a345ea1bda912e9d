namespace welreTix.netcore.Instance.SocketInstance.SocketClient.Commands
{
    /// <summary>
    /// The channel of a message receiver on a device connected to the gateway.
    /// </summary>
    public class MessageReceiver : StandartSocketCommand
    {
        public MessageReceiver(StandartSocketCommand socket) : base(socket)
        {
        }
    }
}
