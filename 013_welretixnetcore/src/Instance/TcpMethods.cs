using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.Enum;

namespace welreTix.netcore.Listener
{
    /// <summary>
    /// The agent's side of the local TCP channel: it listens on 127.0.0.1:10001, where the tray client,
    /// the reboot helper, the remote host and the AMT tool send one TcpEventClass (JSON) per
    /// connection, and it sends events to the tray client, which listens on 127.0.0.1:10003.
    /// </summary>
    public class TcpMethods
    {
        internal const int ClientPort = 10003;

        /// <summary>
        /// Raised once per received message, with the TcpEventClass it carried.
        /// </summary>
        public static event EventHandler<TcpEventClass> TcpEvent;

        /// <summary>
        /// Blocks while it listens (the agent runs it on a background worker). Each connection
        /// carries one message; it is answered with "ok" before the connection is closed, since the
        /// AMT tool and the remote host wait for a reply.
        /// </summary>
        public void TcpListener(int port)
        {
            var server = new System.Net.Sockets.TcpListener(IPAddress.Parse("127.0.0.1"), port);
            server.Start();
            try
            {
                while (true)
                {
                    using (var client = server.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var data = ReadMessage(stream);
                        var obj = GetObject(data);
                        if (obj != null)
                        {
                            Handle(obj);
                        }
                        try
                        {
                            var answer = Encoding.ASCII.GetBytes("ok");
                            stream.Write(answer, 0, answer.Length);
                        }
                        catch (Exception)
                        {
                            // The sender may have closed already.
                        }
                    }
                }
            }
            finally
            {
                server.Stop();
            }
        }

        private static string ReadMessage(NetworkStream stream)
        {
            var bytes = new byte[4096];
            var message = new StringBuilder();
            int i;
            do
            {
                i = stream.Read(bytes, 0, bytes.Length);
                message.Append(Encoding.ASCII.GetString(bytes, 0, i));
            } while (i != 0 && stream.DataAvailable);
            return message.ToString();
        }

        private void Handle(TcpEventClass obj)
        {
            switch (obj.TcpEnum)
            {
                case TcpEventEnum.RebootWindow:
                    GlobalData.RebootWindowResult = obj.Data;
                    break;
            }
            GlobalData.logger?.LogInformation("tcp event " + obj.TcpEnum.ToString());
            TcpEvent?.Invoke(this, obj);
        }

        private static TcpEventClass GetObject(string msg)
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

        public static KeyValuePair<TcpEnum, string> SendMessageTcp(int port, string message)
        {
            try
            {
                using (var client = new TcpClient("127.0.0.1", port))
                using (var stream = client.GetStream())
                {
                    var data = Encoding.ASCII.GetBytes(message);
                    stream.Write(data, 0, data.Length);
                }
                return new KeyValuePair<TcpEnum, string>(TcpEnum.Ok, null);
            }
            catch (ArgumentNullException ex)
            {
                return new KeyValuePair<TcpEnum, string>(TcpEnum.NotReceived, ex.Message);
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

        /// <summary>
        /// Hands a device event to the tray client.
        /// </summary>
        public static Task<KeyValuePair<TcpEnum, string>> SendEvent(TaskEventDto eventitem)
        {
            return Task.Run(() => SendMessageTcp(ClientPort, Utils.ConvertToJson(new TcpEventClass() { TcpEnum = TcpEventEnum.TaskEvent, Data = JsonConvert.SerializeObject(eventitem) })));
        }

        /// <summary>
        /// Tells the tray client to close its gateway room window.
        /// </summary>
        public static Task<KeyValuePair<TcpEnum, string>> SendCloseFrontEnd()
        {
            return Task.Run(() => SendMessageTcp(ClientPort, Utils.ConvertToJson(new TcpEventClass() { TcpEnum = TcpEventEnum.EndedRoom, Data = "" })));
        }

        /// <summary>
        /// Asks the user in the tray client to accept a remote session; isBasic for a basic device.
        /// </summary>
        public static Task<KeyValuePair<TcpEnum, string>> SendRemoteUser(bool isBasic, TaskEventDto eventitem)
        {
            return Task.Run(() => SendMessageTcp(ClientPort, Utils.ConvertToJson(new TcpEventClass()
            {
                TcpEnum = isBasic ? TcpEventEnum.RemoteBackroundBasicUser : TcpEventEnum.RemoteBackgroundUser,
                Data = JsonConvert.SerializeObject(eventitem)
            })));
        }
    }
}
