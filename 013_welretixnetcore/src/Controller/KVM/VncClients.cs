using System.Net.Sockets;
using System.Text;

namespace welreTix.netcore.Controller.KVM
{
    /// <summary>
    /// A VNC (RFB) client that tests the KVM port of a machine: it shakes hands and reads the size of the screen.
    /// </summary>
    public class VncClients
    {
        private readonly int _bitsPerPixel;
        private readonly int _depth;
        private readonly int _timeout;

        public VncClients(int bitsPerPixel, int depth, int timeout)
        {
            _bitsPerPixel = bitsPerPixel;
            _depth = depth;
            _timeout = timeout;
        }

        /// <summary>
        /// "{width}x{height}" of the remote screen; "need ssl" when the server only offers encrypted security types;
        /// null when it cannot be reached or refuses.
        /// </summary>
        public string TestConnection(string ip, int port)
        {
            try
            {
                using var client = new TcpClient();
                if (!client.ConnectAsync(ip, port).Wait(_timeout))
                {
                    return null;
                }
                using var stream = client.GetStream();
                stream.ReadTimeout = _timeout;
                stream.WriteTimeout = _timeout;

                var version = Encoding.ASCII.GetString(Read(stream, 12));
                if (!version.StartsWith("RFB "))
                {
                    return null;
                }
                stream.Write(Encoding.ASCII.GetBytes("RFB 003.008\n"));

                int count = Read(stream, 1)[0];
                if (count == 0)
                {
                    return null;
                }
                var types = Read(stream, count);
                if (!types.Contains((byte)1))
                {
                    return "need ssl";
                }
                stream.Write(new byte[] { 1 });
                var result = Read(stream, 4);
                if (result[0] != 0 || result[1] != 0 || result[2] != 0 || result[3] != 0)
                {
                    return null;
                }
                // ClientInit: shared session.
                stream.Write(new byte[] { 1 });
                var init = Read(stream, 24);
                int width = (init[0] << 8) | init[1];
                int height = (init[2] << 8) | init[3];
                return $"{width}x{height}";
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static byte[] Read(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }
    }
}
