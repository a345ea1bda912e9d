/*
 * Declares an empty internal class with no members, so it holds no state or behavior.
 */
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.WebAPI;
using welreTix.netcore.Data.Vault;
using static System.Collections.Specialized.BitVector32;

namespace welreTix.netcore.DeviceInfo.Limits.CustomLimits
{
    internal class ActiveSShConnection
    {
    }
}
