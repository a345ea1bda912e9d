/*
 * Chooses the scan query kind, Ptr or Any; Ptr is value 0, the default.
 */
namespace welreTix.netcore.Controller.Recognizer.ZeroConfirm
{
    public enum ScanQueryType
    {
        Ptr,
        Any
    }
}
