/*
 * Update vendor kind for a device; Unknown is value 0, the default.
 */
namespace welreTix.netcore.Data
{
    public enum DeviceUpdateType
    {
        Unknown,
        ASUS,
        INTEL
    }

}
