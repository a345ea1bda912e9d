/*
 * Describes one ICE server: address, port, a TURN flag, and login name and password.
 */
namespace welreTix.RemoteHelper.Classes.SignalClasses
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
