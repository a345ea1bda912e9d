using System;

namespace welreTix.RemoteHelper.Classes.WebSocket;

public class WebSocket
{
    /// <summary>
    /// One received frame; the first byte tells its kind (see LocalSignal.SocketReceivedFrame).
    /// </summary>
    public class FrameEvent : EventArgs
    {
        public byte[] Data { get; set; }
    }
}
