/*
 * Event data that carries one frame as a raw byte array.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class FrameEventArgs : EventArgs
    {
        public byte[] Data { get; set; }
    }
}
