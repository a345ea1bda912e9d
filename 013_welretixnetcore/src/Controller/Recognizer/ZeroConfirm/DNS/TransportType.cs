/*
 * Chooses UDP or TCP transport; Udp is value 0, the default.
 */
namespace welreTix.netcore.Controller.Recognizer.ZeroConfirm.DNS
{
    internal enum TransportType
    {
        Udp,
        Tcp
    }
}
