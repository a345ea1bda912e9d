using welreTix.netcore.Enum;
using Microsoft.MixedReality.WebRTC;
using NLog;
using System;
using static welreTix.netcore.Enum.SignallingEnum;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    /// <summary>
    /// Server Socket Object
    ///     enthält die Verbindung zum aktuellen Client
    /// </summary>
    public class ServerSocket
    {
        /// <summary>
        /// PeerConnection
        ///     P2P Objekt WebRTC Microsoft 
        /// </summary>
        public PeerConnection Connection;
        /// <summary>
        /// Event dem die aktuelle Verbindung zugeordnet ist
        /// </summary>
        public Guid EventId { get; set; }
        /// <summary>
        /// Device (physikalisches Device) das diese Verbindung hält 
        /// </summary>
        public Guid DeviceId { get; set; }
        /// <summary>
        /// aktuelle ConnectionId für SignalR
        /// </summary>
        public string ConnectionId { get; set; }
        /// <summary>
        /// wurde AddedMessage empfangen
        /// </summary>
        public bool IsAddedReceived { get; set; }
        /// <summary>
        /// wurde DisconnectedMessage empfangen
        /// </summary>
        public bool IsDisconnectedReceived { get; set; }
        /// <summary>
        /// UserId that is owner of the desktop/application
        ///     die UserId des Users der die AppId verwendet, user/app
        /// </summary>
        public Guid UserId { get; internal set; }        
    }
}
