/*
 * DNS record classes stored as ushort, with explicit values starting at IN = 1.
 */
namespace welreTix.netcore.Controller.Recognizer.ZeroConfirm.DNS
{
    internal enum Class : ushort
    {
        IN = 0x1, // Internet
        CS = 0x2, // CSNET
        CH = 0x3, // CHAOS
        HS = 0x4  // HESIOD
    }
}
