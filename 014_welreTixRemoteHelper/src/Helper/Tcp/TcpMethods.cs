/*
 * Listens on the loopback interface for JSON event messages and dispatches each one to a local
 * action, and also sends text messages to such a listener on another port. TcpListener serves one
 * client at a time: it reads chunks of up to 256 bytes, turns each chunk into a TcpEventClass
 * through GetObject, and switches on its TcpEnum to call User32 or TcpEvents. SendMessageTcp is
 * the sending side, and it reports how the send went as a TcpEnum.
 */
using welreTix.RemoteHelper.Classes.SignalClasses;
using welreTix.RemoteHelper.Enums;
using welreTix.RemoteHelper.Marshalled;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace welreTix.RemoteHelper.Helper.Tcp
{
    public class TcpMethods
    {
        /// <summary>
        /// Blocks the calling thread for good. It returns only when binding or accepting throws,
        /// and the outer catch blocks swallow that exception.
        /// </summary>
        public void TcpListener(int port)
        {
            try
            {
                var server = new TcpListener(IPAddress.Parse("127.0.0.1"), port);
                server.Start();
                // One buffer serves every connection, so each read delivers at most 256 bytes.
                var bytes = new Byte[256];


                while (true)
                {
                    // The next client is accepted only after this stream's reads return 0 or
                    // throw.
                    var stream = server.AcceptTcpClient().GetStream();

                    int i;
                    // A reset connection or a failing handler ends only this connection, not the listener.
                    try
                    {
                        // Read returns 0 once the peer closes its side.
                        while ((i = stream.Read(bytes, 0, bytes.Length)) != 0)
                        {
                            var data = Encoding.ASCII.GetString(bytes, 0, i);

                            // Each chunk is parsed on its own, so a message is acted on only if it
                            // arrives whole within a single read.
                            var obj = GetObject(data);
                            if (obj != null)
                            {
                                // Enum values with no case here are read and ignored.
                                switch (obj.TcpEnum)
                                {
                                    case TcpEventEnum.RoomLogOut:
                                        User32.LockWorkStation();
                                        break;

                                    case TcpEventEnum.CreatedGatewayRoom:
                                        TcpEvents.CreatedGatewayRoom(obj.Data);
                                        break;

                                    case TcpEventEnum.CreateGatewayRoom:
                                        TcpEvents.CreateGatewayRoom(obj.Data);
                                        break;

                                    case TcpEventEnum.EndRoom:
                                        TcpEvents.EndSessionEx();
                                        break;

                                    case TcpEventEnum.RejectGatewayRoom:
                                        TcpEvents.RejectAGateway(obj.Data);
                                        break;

                                    case TcpEventEnum.EndedGatewayRoom:
                                        TcpEvents.EndGateway(obj.Data);
                                        break;

                                    case TcpEventEnum.EndBackgroundSession:
                                        TcpEvents.EndBackGroundSession();
                                        break;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (SocketException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Connects to loopback, writes the message as ASCII and closes. It returns Ok if no
        /// exception is thrown.
        /// </summary>
        public static TcpEnum SendMessageTcp(int port, string message, bool resp = false)
        {
            try
            {
                Console.WriteLine(message);
                var client = new TcpClient("127.0.0.1", port);

                var data = Encoding.ASCII.GetBytes(message);

                var stream = client.GetStream();
                stream.Write(data, 0, data.Length);
                data = new Byte[256];
                // With resp set, waits for one reply read of up to 256 bytes before closing.
                if (resp)
                {
                    var responseData = stream.Read(data, 0, data.Length);
                    Encoding.ASCII.GetString(data, 0, responseData);
                }

                stream.Close();
                client.Close();
                return TcpEnum.Ok;
            }
            catch (ArgumentNullException ex)
            {
                Console.WriteLine(ex.Message);
                // Raised, for example, by GetBytes when message is null.
                return TcpEnum.NotReceived;
            }
            catch (SocketException ex)
            {
                Console.WriteLine(ex.Message);
                // Typically nothing is listening on the port.
                return TcpEnum.NotExist;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return TcpEnum.Error;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the text is not valid JSON, and the caller skips
        /// it.
        /// </summary>
        private TcpEventClass GetObject(string msg)
        {
            try
            {
                return JsonConvert.DeserializeObject<TcpEventClass>(msg);
            }
            catch (Exception)
            {
                return null;
            }
        }

    }
}
