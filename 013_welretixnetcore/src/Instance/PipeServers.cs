
/*
 * Owns the pipe servers, one per name, and reacts to the messages they receive. Each new server
 * has two handlers attached: SendingMessage, which answers a CreateGatewayRoom request by sending
 * the same event back as CreatedGatewayRoom, and BrokenClient, which logs. Replies are routed by
 * the message Id, which must equal the name the server was started under. Stop begins an
 * asynchronous stop for each server and does not wait for any of them.
 */
using Newtonsoft.Json;

using System.Collections.Concurrent;

using Microsoft.Extensions.Logging;

using welreTix.netcore;
using welreTix.netcore.Data.RemoteObjects;


namespace welreTix.netcore.Instance
{
    /// <summary>
    /// Keeps one PipeServer per name and routes replies back by that name. Access to the
    /// dictionary is guarded by a lock on it.
    /// </summary>
    internal class PipeServers
    {
        Dictionary<string, PipeServer> servers = new Dictionary<string, PipeServer>();

        /// <summary>
        /// Returns false for a duplicate name or when InitPipe fails, and only a successful server
        /// is stored. The check and the add happen under one lock, so two callers cannot both add
        /// the same name.
        /// </summary>
        internal bool StartNew(string name)
        {
            lock (servers)
            {
                if (!servers.ContainsKey(name))
                {
                    var server = new PipeServer();
                    InitData(server);
                    if (server.InitPipe(name))
                    {
                        servers.Add(name, server);
                        return true;
                    }
                    else
                        return false;

                }
                else
                    return false;
            }
        }

        private void InitData(PipeServer pipe)
        {
            pipe.SendingMessage += Pipe_SendingMessage;
            pipe.BrokenClient += Pipe_BrokenClient;
        }

        private void Pipe_BrokenClient(object? sender, string e)
        {
            GlobalData.logger.LogError(e);
        }

        /// <summary>
        /// A message that fails to parse leaves thisEvent null, and the null switch value matches
        /// no case. For example, a message with Id "a" and TcpEnum CreateGatewayRoom has the same
        /// object changed to CreatedGatewayRoom, serialized, and queued on server "a".
        /// </summary>
        private void Pipe_SendingMessage(object? sender, SendingMessage e)
        {
            if (e.Message != null)
            {
                TcpEventClass thisEvent = null;
                try
                {
                    thisEvent = JsonConvert.DeserializeObject<TcpEventClass>(e.Message);
                }
                catch (Exception ex)
                {
                    GlobalData.logger.LogError(ex.Message);
                }
                switch (thisEvent?.TcpEnum)
                {
                    case RemoteEnums.TcpEventEnum.CreateGatewayRoom:
                        Task.Factory.StartNew(async () =>
                        {
                            thisEvent.TcpEnum = RemoteEnums.TcpEventEnum.CreatedGatewayRoom;
                            AddMessage(new SendingMessage() { Id = e.Id, Message = JsonConvert.SerializeObject(thisEvent) });
                        });
                        break;
                }
            }
        }

        internal void AddMessage(SendingMessage message)
        {
            // The lookup happens under the lock, but the send happens outside it. A message whose
            // Id matches no server is silently dropped.
            PipeServer? server;
            lock (servers)
            {
                servers.TryGetValue(message.Id, out server);
            }
            if (server != null)
            {
                server.AddMessage(message.Message);
            }
        }

        internal void Stop()
        {
            // StopNew is async void and removes its entry only after an await. The loop therefore
            // works on a copy of the names, and it cannot wait for any stop to finish.
            List<string> names;
            lock (servers)
            {
                names = new List<string>(servers.Keys);
            }
            for (int counter = 0; counter < names.Count; counter++)
            {
                StopNew(names[counter]);
            }
        }

        /// <summary>
        /// Being async void, callers cannot await this or catch its exceptions. Handlers are
        /// detached before stopping, so the server raises no events into this class during
        /// shutdown. The lock is not held across the await, and the entry is removed only after
        /// StopPipe finishes.
        /// </summary>
        internal async void StopNew(string name)
        {
            PipeServer? server;
            lock (servers)
            {
                servers.TryGetValue(name, out server);
            }
            if (server != null)
            {
                Deinit(server);
                await server.StopPipe();
                lock (servers)
                {
                    servers.Remove(name);
                }

            }

        }

        /// <summary>
        /// This must detach exactly the two handlers that InitData attached.
        /// </summary>
        private void Deinit(PipeServer pipe)
        {
            pipe.SendingMessage -= Pipe_SendingMessage;
            pipe.BrokenClient -= Pipe_BrokenClient;


        }


    }
}
