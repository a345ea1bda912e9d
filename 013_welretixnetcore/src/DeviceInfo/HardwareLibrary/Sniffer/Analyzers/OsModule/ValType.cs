/*
 * Comparison kinds Is, Higher, Lower and From, numbered 0 to 3.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Sniffer.Analyzers.OsModule
{
    public enum ValType
    {
        Is,
        Higher,
        Lower,
        From
    }
}
