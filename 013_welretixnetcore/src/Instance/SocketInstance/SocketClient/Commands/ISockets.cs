namespace welreTix.netcore.Instance.SocketInstance.SocketClient.Commands
{
    /// <summary>
    /// Operating-system settings of the gateway's listening socket.
    /// </summary>
    public interface ISockets
    {
        /// <summary>
        /// Switches TCP keep-alive on for the socket; false when it cannot be set.
        /// </summary>
        bool KeepAlive();
    }
}
