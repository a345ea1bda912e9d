namespace welreTix.client.Models.RemoteModel
{
    /// <summary>
    /// The fields of a remote-session auth question (see AuthHeader.CreateAuthQuestion).
    /// </summary>
    public class StandartKey
    {
        public string Url { get; set; }

        public string Host { get; set; }

        public string Key { get; set; }

        public bool CanConnectCommand { get; set; }

        public string OtherIpAddress { get; set; }
    }
}
