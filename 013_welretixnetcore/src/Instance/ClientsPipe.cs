
/*
 * Keeps named pipe client connections keyed by name and sends text messages to them. AddClient
 * connects a new PipeClient and keeps it only if the connect succeeds. AddMessage hands text to
 * the matching client's outgoing queue. Stop first queues an Ended event, then waits for it to go
 * out, then closes the client and drops its entry. RemoveClients stops each client in turn. The
 * dictionary is used without a lock.
 */
using Newtonsoft.Json;

using System.Collections.Concurrent;
using System.IO.Pipes;

using Microsoft.Extensions.Logging;

using welreTix.netcore;
using welreTix.netcore.Data.RemoteObjects;

namespace welreTix.netcore.Instance
{
    internal class ClientsPipe
    {
        Dictionary<string, PipeClient> _clients = new Dictionary<string, PipeClient>();


        /// <summary>
        /// Returns false if the name is already present or the connect fails. In both cases nothing
        /// is stored.
        /// </summary>
        internal async Task<bool> AddClient(string name, bool fromRemote = false)
        {
            var client = new PipeClient();
            if (!_clients.ContainsKey(name))
            {
                Init(client);
                if(await client.InitClient(name, fromRemote))
                {
                    _clients.Add(name, client);
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        private void Init(PipeClient client)
        {
            client.ServerBroken += Client_ServerBroken;
        }

        private void Client_ServerBroken(object? sender, string e)
        {
        }

        internal async Task RemoveClients()
        {
            // The keys are copied first because Stop removes entries from the dictionary being
            // walked.
            foreach (var name in _clients.Keys.ToList())
            {
                await Stop(name);
            }
        }

        internal async Task Stop(string name)
        {
            if(_clients.ContainsKey(name))
            {
                Deinit(_clients[name]);
                // The Ended event is only queued here. The client's write loop polls every 100 ms,
                // so the one-second delay gives it time to send the event before StopClient clears
                // the queue.
                _clients[name].AddMessage(JsonConvert.SerializeObject(new TcpEventClass() { TcpEnum = welreTix.netcore.Data.RemoteObjects.RemoteEnums.TcpEventEnum.Ended }));
                await Task.Delay(1000);
                await _clients[name].StopClient();
                _clients.Remove(name);
            }
        }

        private void Deinit(PipeClient pipeClient)
        {
            pipeClient.ServerBroken -= Client_ServerBroken;
        }

        internal bool AddMessage(string? clientName, string message)
        {
            if (_clients.ContainsKey(clientName))
            {
                _clients[clientName].AddMessage(message);
                return true;
            }
            else
                return false;
        }
    }
}
