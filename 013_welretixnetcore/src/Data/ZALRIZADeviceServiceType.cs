/*
 * Service types with explicit values None = 0 and Other = 1.
 */
namespace welreTix.netcore.Data
{
    public enum ZALRIZADeviceServiceType
    {
        None = 0,
        Other = 1
    }
}
