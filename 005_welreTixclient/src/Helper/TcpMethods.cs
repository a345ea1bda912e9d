using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using welreTix.client.Models.RemoteModel;

namespace welreTix.client.Helper
{
    /// <summary>
    /// Local TCP exchange with the agent: the client listens on 127.0.0.1 (port 10003, where the
    /// updater and agent send client events) and answers on the agent's port 10001. Each message is
    /// one connection carrying one TcpEventClass as JSON (ASCII), read as the agent writes it.
    /// </summary>
    public static class TcpMethods
    {
        /// <summary>
        /// Raised once per received message, with the TcpEventClass as the sender.
        /// </summary>
        public static event EventHandler TcpEvent;

        /// <summary>
        /// Starts listening and returns; messages are read in the background and TcpEvent is raised
        /// in the synchronization context of the caller, so App's call delivers them on the UI
        /// thread, where MainWindow's handler touches its controls.
        /// </summary>
        public static void TcpListener(int port)
        {
            var context = SynchronizationContext.Current;
            try
            {
                var server = new TcpListener(IPAddress.Parse("127.0.0.1"), port);
                server.Start();
                Task.Run(() => Listen(server, context));
            }
            catch (SocketException ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        private static void Listen(TcpListener server, SynchronizationContext context)
        {
            try
            {
                while (true)
                {
                    using (var client = server.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    using (var reader = new StreamReader(stream, Encoding.ASCII))
                    {
                        string data;
                        try
                        {
                            data = reader.ReadToEnd();
                        }
                        catch (IOException)
                        {
                            // A reset connection loses only its own message, not the listener.
                            continue;
                        }

                        var obj = GetObject(data);
                        if (obj != null)
                        {
                            if (context != null)
                            {
                                context.Post(_ => TcpEvent?.Invoke(obj, EventArgs.Empty), null);
                            }
                            else
                            {
                                TcpEvent?.Invoke(obj, EventArgs.Empty);
                            }
                        }
                    }
                }
            }
            catch (SocketException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public static bool SendMessageTcp(int port, string message)
        {
            try
            {
                TcpClient client = new TcpClient("127.0.0.1", port);
                Byte[] data = Encoding.ASCII.GetBytes(message);
                NetworkStream stream = client.GetStream();
                stream.Write(data, 0, data.Length);
                stream.Close();
                client.Close();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        public static string ConvertToJson(TcpEventClass eventClass)
        {
            return JsonConvert.SerializeObject(eventClass);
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
    }
}
