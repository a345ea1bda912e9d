// Stand-in for NurApiDotNet.NurApi, the Nordic ID NUR API that drives a Nordic ID RFID reader over
// its socket (port 4333). ConnectSocket opens a real TCP connection to the reader's host, and a
// reader whose host is gone reports itself disconnected. The stand-in has no antenna: the tags a
// reader at a host has in range are the ones a run hands it with NurApi.SetTagsInRange(host, ...).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace NurApiDotNet
{
    public class NurApi : IDisposable
    {
        private static readonly ConcurrentDictionary<string, Tag[]> TagsInRange = new ConcurrentDictionary<string, Tag[]>();

        private TcpClient _socket;
        private string _host;
        private readonly List<Tag> _idBuffer = new List<Tag>();
        private readonly TagStorage _tagStorage = new TagStorage();

        public event EventHandler<NurEventArgs> DisconnectedEvent;

        // Raised by a reader in server mode when a client leaves; the stand-in has no server mode.
        public event EventHandler<ClientInfoEventArgs> ClientDisconnectedEvent;

        public event EventHandler<InventoryStreamEventArgs> InventoryStreamEvent;

        /// <summary>
        /// Puts the given tags in range of the reader at host (replacing the ones before); no tags
        /// leaves none in range.
        /// </summary>
        public static void SetTagsInRange(string host, params Tag[] tags)
        {
            TagsInRange[host] = tags ?? new Tag[0];
        }

        public void ConnectSocket(string host, int port)
        {
            var socket = new TcpClient();
            if (!socket.ConnectAsync(host, port).Wait(5000))
            {
                socket.Dispose();
                throw new TimeoutException($"Connect {host}:{port} timed out");
            }

            _socket = socket;
            _host = host;
        }

        /// <summary>
        /// True while the reader's socket is open; a socket the reader has closed raises
        /// DisconnectedEvent and reports false.
        /// </summary>
        public bool IsConnected()
        {
            if (_socket == null)
            {
                return false;
            }

            try
            {
                if (_socket.Client.Poll(0, SelectMode.SelectRead) && _socket.Client.Available == 0)
                {
                    Close();
                    return false;
                }
            }
            catch (Exception)
            {
                Close();
                return false;
            }

            return true;
        }

        public void Disconnect()
        {
            if (_socket != null)
            {
                Close();
            }
        }

        public void Dispose()
        {
            _socket?.Dispose();
            _socket = null;
        }

        /// <summary>
        /// One inventory round: the module's id buffer receives the tags in range.
        /// </summary>
        public InventoryResponse SimpleInventory()
        {
            if (!IsConnected())
            {
                throw new InvalidOperationException("Transport not connected");
            }

            lock (_idBuffer)
            {
                _idBuffer.Clear();
                if (TagsInRange.TryGetValue(_host, out var tags))
                {
                    _idBuffer.AddRange(tags);
                }

                return new InventoryResponse() { numTagsFound = _idBuffer.Count };
            }
        }

        /// <summary>
        /// Moves the module's id buffer into the tag storage (one entry per EPC) and returns it.
        /// </summary>
        public TagStorage FetchTags()
        {
            lock (_idBuffer)
            {
                foreach (var tag in _idBuffer)
                {
                    _tagStorage.Add(tag);
                }

                return _tagStorage;
            }
        }

        public TagStorage GetTagStorage()
        {
            return _tagStorage;
        }

        public void ClearTags()
        {
            _tagStorage.Clear();
        }

        public void ClearIdBuffer()
        {
            lock (_idBuffer)
            {
                _idBuffer.Clear();
            }
        }

        public void ClearTagsEx()
        {
            ClearIdBuffer();
            ClearTags();
        }

        /// <summary>
        /// Streams one inventory round in the background into the tag storage and reports it with
        /// InventoryStreamEvent; the stand-in's stream stops after each round (data.stopped).
        /// </summary>
        public void StartInventoryStream()
        {
            Task.Run(async () =>
            {
                await Task.Delay(1000);
                SimpleInventory();
                FetchTags();
                InventoryStreamEvent?.Invoke(this, new InventoryStreamEventArgs() { data = new InventoryStreamData() { stopped = true } });
            });
        }

        /// <summary>
        /// The stand-in has no speaker: the beep is only checked against the connection.
        /// </summary>
        public void Beep(int frequency, int time, int duty)
        {
            if (!IsConnected())
            {
                throw new InvalidOperationException("Transport not connected");
            }
        }

        private void Close()
        {
            _socket.Dispose();
            _socket = null;
            DisconnectedEvent?.Invoke(this, new NurEventArgs());
        }

        public class Tag
        {
            public byte[] epc;

            public int scaledRssi;

            public Tag(byte[] epc, int scaledRssi)
            {
                this.epc = epc;
                this.scaledRssi = scaledRssi;
            }

            public string GetEpcString()
            {
                return Convert.ToHexString(epc);
            }

            public override string ToString()
            {
                return GetEpcString();
            }
        }

        public class TagStorage : IEnumerable<Tag>
        {
            private readonly List<Tag> _tags = new List<Tag>();

            internal void Add(Tag tag)
            {
                lock (_tags)
                {
                    _tags.RemoveAll(t => t.GetEpcString() == tag.GetEpcString());
                    _tags.Add(tag);
                }
            }

            internal void Clear()
            {
                lock (_tags)
                {
                    _tags.Clear();
                }
            }

            public IEnumerator<Tag> GetEnumerator()
            {
                lock (_tags)
                {
                    return _tags.ToList().GetEnumerator();
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        public struct InventoryResponse
        {
            public int numTagsFound;
        }

        public struct InventoryStreamData
        {
            public bool stopped;
        }

        public class InventoryStreamEventArgs : EventArgs
        {
            public InventoryStreamData data;
        }

        public class NurEventArgs : EventArgs
        {
        }

        public class ClientInfoEventArgs : EventArgs
        {
        }
    }
}
