/*
 * Pairs an IP address string with an integer port number.
 */
namespace welreTix.netcore.Data
{
    public class IPWebSocketConnection
    {
        public string IpAddress { get; set; }
        public int Port { get; set; }
    }
}
