/*
 * Declares an empty internal class with no members or behavior.
 */
namespace welreTix.netcore.DeviceInfo.Limits
{
    internal class FanTemperatureLimitLinux
    {
    }
}
