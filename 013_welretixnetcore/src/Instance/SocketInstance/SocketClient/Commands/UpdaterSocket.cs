namespace welreTix.netcore.Instance.SocketInstance.SocketClient.Commands
{
    /// <summary>
    /// The channel of the updater on a device connected to the gateway.
    /// </summary>
    public class UpdaterSocket : StandartSocketCommand
    {
        public UpdaterSocket(StandartSocketCommand socket) : base(socket)
        {
        }
    }
}
