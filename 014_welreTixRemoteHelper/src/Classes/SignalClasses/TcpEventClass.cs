/*
 * Pairs a TCP event kind with a string payload.
 */
using welreTix.RemoteHelper.Enums;

namespace welreTix.RemoteHelper.Classes.SignalClasses
{
    public class TcpEventClass
    {
        public TcpEventEnum TcpEnum { get; set; }
        public string Data { get; set; }
    }
}
