/*
 * Pairs a TCP event kind with its string payload.
 */
namespace welreTix.agent_Updater.Controller
{
    public class TcpEventClass
    {
        public TcpEventEnum TcpEnum { get; set; }
        public string Data { get; set; }
    }
}
