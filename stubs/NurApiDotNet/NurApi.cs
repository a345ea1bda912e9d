// Stand-in for NurApiDotNet.NurApi, the Nordic ID NUR API that drives a Nordic ID RFID reader over
// its socket (port 4333). ConnectSocket opens a real TCP connection to the reader's host, and a
// reader whose host is gone reports itself disconnected. The stand-in has no antenna: the reader's
// side of the socket says which tags are in range, one line each time they change, the tags
// separated by spaces as EPC in hex with an optional ":RSSI" (0-100, default 100); an empty line
// leaves none in range.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace NurApiDotNet
{
    public class NurApi : IDisposable
    {
        private TcpClient _socket;
        private Tag[] _tagsInRange = new Tag[0];
        private readonly StringBuilder _fromReader = new StringBuilder();
        private readonly List<Tag> _idBuffer = new List<Tag>();
        private readonly TagStorage _tagStorage = new TagStorage();

        public event EventHandler<NurEventArgs> DisconnectedEvent;

        // Raised by a reader in server mode when a client leaves; the stand-in has no server mode.
        public event EventHandler<ClientInfoEventArgs> ClientDisconnectedEvent;

        public event EventHandler<InventoryStreamEventArgs> InventoryStreamEvent;

        public void ConnectSocket(string host, int port)
        {
            var socket = new TcpClient();
            if (!socket.ConnectAsync(host, port).Wait(5000))
            {
                socket.Dispose();
                throw new TimeoutException($"Connect {host}:{port} timed out");
            }

            _socket = socket;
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
                _idBuffer.AddRange(ReadTagsInRange());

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

        /// <summary>
        /// The tags of the last complete line the reader's side sent (those before when it sent none
        /// since).
        /// </summary>
        private Tag[] ReadTagsInRange()
        {
            while (_socket.Available > 0)
            {
                var buffer = new byte[_socket.Available];
                int read = _socket.GetStream().Read(buffer, 0, buffer.Length);
                _fromReader.Append(Encoding.ASCII.GetString(buffer, 0, read));
            }

            string received = _fromReader.ToString();
            int end = received.LastIndexOf('\n');
            if (end >= 0)
            {
                _fromReader.Remove(0, end + 1);
                string line = received.Substring(0, end).Split('\n').Last();
                _tagsInRange = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(y => y.Split(':'))
                    .Select(y => new Tag(Convert.FromHexString(y[0]), y.Length > 1 ? int.Parse(y[1]) : 100))
                    .ToArray();
            }

            return _tagsInRange;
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
