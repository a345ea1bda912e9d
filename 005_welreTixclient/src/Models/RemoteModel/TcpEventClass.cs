using System;

namespace welreTix.client.Models.RemoteModel
{
    /// <summary>
    /// One message between the client and the local agent, serialized as {"TcpEnum":n,"Data":"..."}.
    /// </summary>
    public class TcpEventClass
    {
        public TcpEventEnum TcpEnum { get; set; }
        public String Data { get; set; }
    }
}
