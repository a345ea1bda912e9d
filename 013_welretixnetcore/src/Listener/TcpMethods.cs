using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;
using welreTix.netcore.Enum;
using welreTix.netcore.Events;

namespace welreTix.netcore.Listener
{
    /// <summary>
    /// The agent's local TCP channel: it listens on 127.0.0.1:10001 for its helpers (client,
    /// reboot helper, remote helpers) and sends client events to the tray client on 10003. Each
    /// message is one connection carrying one TcpEventClass as JSON (ASCII).
    /// </summary>
    public class TcpMethods
    {
        /// <summary>
        /// The tray client's port.
        /// </summary>
        public const int ClientPort = 10003;

        /// <summary>
        /// Listens on 127.0.0.1:port and handles each message; blocks for as long as it listens.
        /// </summary>
        public void TcpListener(int port)
        {
            var server = new System.Net.Sockets.TcpListener(IPAddress.Loopback, port);
            server.Start();
            try
            {
                while (true)
                {
                    using (var client = server.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        // Most senders close after writing; the AMT tools wait for an answer instead,
                        // so a second of silence also ends a message, and closing is the answer.
                        stream.ReadTimeout = 1000;
                        var message = new MemoryStream();
                        var buffer = new byte[4096];
                        try
                        {
                            int read;
                            while ((read = stream.Read(buffer, 0, buffer.Length)) != 0)
                            {
                                message.Write(buffer, 0, read);
                            }
                        }
                        catch (IOException)
                        {
                        }
                        Handle(Encoding.ASCII.GetString(message.ToArray()));
                    }
                }
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// Hands one received message on to the agent's handlers.
        /// </summary>
        internal static void Handle(string message)
        {
            TcpEventClass tcpEvent;
            try
            {
                tcpEvent = JsonConvert.DeserializeObject<TcpEventClass>(message);
            }
            catch (Exception ex)
            {
                GlobalData.logger?.LogError("TcpListener: " + ex.Message);
                return;
            }
            if (tcpEvent == null)
            {
                return;
            }

            switch (tcpEvent.TcpEnum)
            {
                case TcpEventEnum.CreateGatewayRoom:
                    TcpEvents.CreateGatewayRoom(tcpEvent.Data);
                    break;
                case TcpEventEnum.CreatedGatewayRoom:
                    TcpEvents.CreatedGatewayRoom(tcpEvent.Data);
                    break;
                case TcpEventEnum.RejectGatewayRoom:
                    TcpEvents.RejectAGateway(tcpEvent.Data);
                    break;
                case TcpEventEnum.EndedGatewayRoom:
                    TcpEvents.EndGateway(tcpEvent.Data);
                    break;
                case TcpEventEnum.ThreadChanged:
                    if (int.TryParse(tcpEvent.Data, out int session))
                    {
                        TcpEvents.ChangedSession(session);
                    }
                    break;
                case TcpEventEnum.Ended:
                    TcpEvents.EndSessionEx();
                    break;
                case TcpEventEnum.RebootWindow:
                    GlobalData.RebootWindowResult = tcpEvent.Data;
                    break;
            }
        }

        /// <summary>
        /// Shows a backend task event (messages, remote and file-transfer state) in the tray client.
        /// </summary>
        public static Task<KeyValuePair<TcpEnum, string>> SendEvent(TaskEventDto taskEvent)
        {
            return Task.Run(() => SendMessageTcp(ClientPort, JsonConvert.SerializeObject(new TcpEventClass
            {
                TcpEnum = TcpEventEnum.TaskEvent,
                Data = JsonConvert.SerializeObject(taskEvent)
            })));
        }

        /// <summary>
        /// Asks the logged-on user to accept a background remote session (basic device or not).
        /// </summary>
        public static Task<KeyValuePair<TcpEnum, string>> SendRemoteUser(bool basicDevice, TaskEventDto taskEvent)
        {
            return Task.Run(() => SendMessageTcp(ClientPort, JsonConvert.SerializeObject(new TcpEventClass
            {
                TcpEnum = basicDevice ? TcpEventEnum.RemoteBackroundBasicUser : TcpEventEnum.RemoteBackgroundUser,
                Data = JsonConvert.SerializeObject(taskEvent)
            })));
        }

        /// <summary>
        /// Closes the client's gateway room window.
        /// </summary>
        public static Task<KeyValuePair<TcpEnum, string>> SendCloseFrontEnd()
        {
            return Task.Run(() => SendMessageTcp(ClientPort, JsonConvert.SerializeObject(new TcpEventClass
            {
                TcpEnum = TcpEventEnum.EndedRoom,
                Data = string.Empty
            })));
        }

        /// <summary>
        /// Sends one message to 127.0.0.1:port. NotExist when nothing listens there.
        /// </summary>
        public static KeyValuePair<TcpEnum, string> SendMessageTcp(int port, string message)
        {
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                using (NetworkStream stream = client.GetStream())
                {
                    byte[] data = Encoding.ASCII.GetBytes(message);
                    stream.Write(data, 0, data.Length);
                }
                return new KeyValuePair<TcpEnum, string>(TcpEnum.Ok, string.Empty);
            }
            catch (SocketException ex)
            {
                return new KeyValuePair<TcpEnum, string>(TcpEnum.NotExist, ex.Message);
            }
            catch (Exception ex)
            {
                return new KeyValuePair<TcpEnum, string>(TcpEnum.Error, ex.Message);
            }
        }
    }
}
