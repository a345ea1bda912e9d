/*
 * Carries a version string and a state string, both internal.
 */
namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers
{
    internal class DKPGBaseHealthInfo
    {
        internal string Version { get; set; }

        internal string State { get; set; }
    }
}
