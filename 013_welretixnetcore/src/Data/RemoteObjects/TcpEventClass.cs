/*
 * Pairs a TcpEventEnum value with a string payload.
 */
using welreTix.netcore.Data.RemoteObjects.RemoteEnums;

namespace welreTix.netcore.Data.RemoteObjects
{
    public class TcpEventClass
    {
        public TcpEventEnum TcpEnum { get; set; }

        public string Data { get; set; }
    }
}
