namespace welreTix.netcore.Instance.SocketInstance.SocketClient.Commands
{
    /// <summary>
    /// The channel of the tray client (App) on a device connected to the gateway.
    /// </summary>
    public class ClientSocketCommand : StandartSocketCommand
    {
        public ClientSocketCommand(StandartSocketCommand socket) : base(socket)
        {
        }
    }
}
