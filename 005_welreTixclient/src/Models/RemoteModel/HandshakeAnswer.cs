using System;

namespace welreTix.client.Models.RemoteModel
{
    /// <summary>
    /// The fields of a handshake answer read by AuthHeader.GetAnswer.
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
