using welreTix.netcore.Data;
using ErrorEventArgs = welreTix.netcore.Data.RemoteObjects.Signalling.ErrorEventArgs;

namespace welreTix.netcore.Instance.SocketInstance.SocketClient.Commands
{
    /// <summary>
    /// One channel of a device connected to the gateway's socket server.
    /// </summary>
    public interface ISocketCommand
    {
        CommandsType Type { get; }

        event EventHandler<ErrorEventArgs> OnError;

        event EventHandler<ErrorEventArgs> Stoped;

        /// <summary>
        /// Sends one message: the type byte, then the data.
        /// </summary>
        Task<bool> SendObject(byte[] data, int type);

        Task<bool> Stop();
    }
}
