
/*
 * Transport protocols Tcp, Udp, Sctp and Dccp, numbered 0 to 3.
 */
namespace welreTix.netcore.Data.ObjectConverter
{
    public enum Protocol
    {
        Tcp,
        Udp,
        Sctp,
        Dccp
    }
}
