namespace welreTix.netcore.Data.RemoteObjects
{
    /// <summary>
    /// A user connected to a device through the gateway (SocketManager keeps the list).
    /// </summary>
    public class ClientData
    {
    }
}
