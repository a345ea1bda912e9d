using welretix.netcore.Data.RemoteObjects.RemoteEnums;

namespace welretix.netcore.Data.RemoteObjects
{
    public class TcpEventClass
    {
        public TcpEventEnum TcpEnum { get; set; }

        public string Data { get; set; }
    }
}
