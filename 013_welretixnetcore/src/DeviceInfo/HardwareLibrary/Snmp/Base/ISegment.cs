/*
 * Segment that yields its ISnmpData for a VersionCode and converts itself to a Sequence.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Base
{
    public interface ISegment
    {
        ISnmpData GetData(VersionCode version);

        Sequence ToSequence();
    }
}
