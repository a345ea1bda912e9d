using welretix.netcore;
using welretix.netcore.Data;
using welretix.netcore.DeviceInfo.HardwareLibrary.Linux.Collectors;
using welretix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers.Ssh;
using welretix.netcore.DeviceInfo.HardwareLibrary.Snmp.Collectors;
using welretix.netcore.DeviceInfo.Sensor;
using welretix.netcore.Ssh.Enum;
using welretix.netcore.Ssh.Models;
using welretix.netcore.WebAPI;
using welreTix.netcore.Data.Vault;
using static System.Collections.Specialized.BitVector32;

namespace welreTix.netcore.DeviceInfo.Limits.CustomLimits
{
    /// <summary>
    /// Placeholder type for an active SSH connection; it declares no members and holds no state.
    /// </summary>
    internal class ActiveSShConnection
    {
    }
}
