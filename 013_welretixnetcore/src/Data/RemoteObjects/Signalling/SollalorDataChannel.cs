using welreTix.netcore.Enum;
using Microsoft.MixedReality.WebRTC;
using static welreTix.netcore.Enum.SignallingEnum;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    /// <summary>
    /// Data Channel Object
    /// </summary>
    public class SollalorDataChannel
    {
        /// <summary>
        /// aktuell verwendet Type 1
        /// </summary>
        public SignallingEnum.DataChannelType Type { get; set; }

        /// <summary>
        /// Microsoft.MixedReality.WebRTC.DataChannel
        /// </summary>
        public DataChannel Data { get; set; }
        
        /// <summary>
        /// Datenkanal wurde erfolgreich geöffnet
        /// </summary>
        public bool? Opened { get; set; }
        
        /// <summary>
        /// Gibt an ob der Datenkanal geschlossen werden soll
        /// </summary>
        public bool ShouldClosed { get; set; }
        
        /// <summary>
        /// Gibt an ob der Datenkanal rejected ist
        /// </summary>
        public bool Rejected { get; set; }
    }
}
