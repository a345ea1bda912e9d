using welreTix.netcore.Data.RemoteObjects;

namespace welreTix.netcore.Instance.SocketInstance.SocketClient.Commands
{
    /// <summary>
    /// The emitting side of a remote session the gateway opens for a device it serves; it holds the
    /// room the backend gave for it.
    /// </summary>
    public class RemoteEmiterSocket
    {
        public RemoteRoom Room { get; }

        public RemoteEmiterSocket(RemoteRoom room)
        {
            Room = room;
        }
    }
}
