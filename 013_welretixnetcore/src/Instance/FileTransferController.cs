/*
 * Holds a SignalR hub connection, a WebRTC peer connection and a data channel for one task keyed
 * by TaskId, along with its text, and splits each received channel message into a leading byte and
 * the remaining payload.
 */
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.SignalR.Protocol;
using Microsoft.MixedReality.WebRTC;
using System;
using System.Threading.Tasks;

namespace welreTix.netcore.Instance
{
    public class FileTransferController
    {
        private HubConnection _connection;
        private PeerConnection _peer;
        private DataChannel channel;
        private string _text;
        public event EventHandler Stoped;

        public Guid TaskId { get; set; }

        public FileTransferController(Guid id, string text)
        {
            TaskId = id;
            _text = text; 
        }


        private void Channel_MessageReceived(byte[] message)
        {
            // The first byte is split off from the payload. For example, a 5-byte message gives a
            // 4-byte array copied from index 1, with b = message[0]. The message must hold at
            // least one byte.
            byte[] array = new byte[message.Length - 1];
            Buffer.BlockCopy(message, 1, array, 0, array.Length);
            byte b = message[0];
        }
        private async Task StartConnection()
        {
        }
    }
}
