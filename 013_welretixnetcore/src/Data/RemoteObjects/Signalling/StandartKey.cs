/*
 * Holds a URL, a host and a key, a flag that allows the connect command, and another IP address as
 * text.
 */
namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class StandartKey
    {
        public string Url { get; set; }

        public string Host { get; set; }

        public string Key { get; set; }

        public bool CanConnectCommand { get; set; }

        public string OtherIpAddress { get; set; }
    }
}
