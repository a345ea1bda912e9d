namespace welreTix.netcore.Instance.SocketInstance.SocketClient.HandshakeVarification
{
    /// <summary>
    /// The answer to a socket handshake, read by AuthHeader.GetAnswer.
    /// </summary>
    public class HandshakeAnswer
    {
        public DateTime TimeStamp { get; set; }

        public Guid DeviceId { get; set; }

        public string AnswerMessage { get; set; }

        public string Host { get; set; }

        public string Url { get; set; }
    }
}
