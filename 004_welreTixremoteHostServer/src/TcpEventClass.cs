/*
 * Message that TcpMethods sends as JSON to a local listener: an event code and a text payload.
 */
namespace welreTix.remoteHostServer
{
    public class TcpEventClass
    {
        public TcpEventEnum TcpEnum { get; set; }
        public string Data { get; set; }
    }
    public enum TcpEventEnum
    {
        GetUser = 240
    }
}
