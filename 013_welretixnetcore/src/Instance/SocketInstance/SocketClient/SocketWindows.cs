using System.Net.Sockets;
using welreTix.netcore.Instance.SocketInstance.SocketClient.Commands;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows
{
    /// <summary>
    /// Socket settings of the gateway's listening socket on Windows.
    /// </summary>
    public class SocketWindows : ISockets
    {
        private readonly Socket _socket;

        public SocketWindows(Socket socket)
        {
            _socket = socket;
        }

        public bool KeepAlive()
        {
            try
            {
                _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
