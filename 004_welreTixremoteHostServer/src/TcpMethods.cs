/*
 * Reports logon results to a local listener on loopback port 10001, as one JSON TcpEventClass per
 * connection. Both helpers use the GetUser code and tell success from failure only by the "true "
 * or "false " prefix on Data.
 */
using Newtonsoft.Json;
using System;
using System.Net.Sockets;
using System.Text;

namespace welreTix.remoteHostServer
{
    internal class TcpMethods
    {
        internal static void SendLoggedUser(string name)
        {
            TcpEventClass tcpEvent = new TcpEventClass()
            {
                TcpEnum = TcpEventEnum.GetUser,
                Data = "true " + name
            };
            // e.g. name "admin" serializes to {"TcpEnum":240,"Data":"true admin"}, since
            // Newtonsoft writes enums as numbers by default.
            SendMessageTcp(10001, JsonConvert.SerializeObject(tcpEvent));

        }
        internal static void GetLoggedOutException(string ex)
        {
            TcpEventClass tcpEvent = new TcpEventClass()
            {
                TcpEnum = TcpEventEnum.GetUser,
                Data = "false " + ex
            };
            SendMessageTcp(10001, JsonConvert.SerializeObject(tcpEvent));
        }
        /// <summary>
        /// Opens a new TCP connection per message, writes the bytes and closes, reading nothing
        /// back. ASCII encoding turns any non-ASCII character, e.g. in a user name, into '?'. Every
        /// exception is printed and swallowed, so callers can't tell whether delivery failed.
        /// </summary>
        private static void SendMessageTcp(Int32 port, string message)
        {
            try
            {
                Console.WriteLine(message);
                TcpClient client = new TcpClient("127.0.0.1", port);
                Byte[] data = System.Text.Encoding.ASCII.GetBytes(message);
                NetworkStream stream = client.GetStream();
                stream.Write(data, 0, data.Length);
                data = new Byte[256];
                stream.Close();
                client.Close();
            }
            catch (ArgumentNullException e)
            {
                Console.WriteLine(e.Message);
            }
            catch (SocketException e)
            {
                Console.WriteLine(e.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

    }
}
