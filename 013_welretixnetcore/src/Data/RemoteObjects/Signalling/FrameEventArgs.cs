using System;

namespace welretix.netcore.Data.RemoteObjects.Signalling
{
    public class FrameEventArgs : EventArgs
    {
        public byte[] Data { get; set; }
    }
}
