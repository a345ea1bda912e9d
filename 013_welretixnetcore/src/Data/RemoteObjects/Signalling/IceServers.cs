/*
 * Describes one ICE server: its URL, its port as text, whether it is a TURN server, and a name and
 * password.
 */
namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class IceServers
    {
        public string Url { get; set; }

        public string Port { get; set; }

        public bool IsTurn { get; set; }

        public string Name { get; set; }

        public string Password { get; set; }
    }
}
