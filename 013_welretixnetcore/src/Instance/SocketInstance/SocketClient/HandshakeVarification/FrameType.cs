namespace welreTix.netcore.Instance.SocketInstance.SocketClient.HandshakeVarification
{
    /// <summary>
    /// WebSocket frame opcodes (RFC 6455), as AuthHeader.CreateHeader writes them.
    /// </summary>
    public enum FrameType : byte
    {
        Continuation = 0,
        Text = 1,
        Binary = 2,
        Close = 8,
        Ping = 9,
        Pong = 10
    }
}
