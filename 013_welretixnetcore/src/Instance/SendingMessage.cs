namespace welreTix.netcore.Instance
{
    /// <summary>
    /// A text a pipe server received (or is to send), with the name of the pipe it belongs to.
    /// </summary>
    internal class SendingMessage
    {
        public string Id { get; set; }

        public string Message { get; set; }
    }
}
