/*
 * Attaches a LanSpeedJsonClass measurement to the Guid of one adapter.
 */
using System;

using welreTix.netcore.DeviceInfo.HardwareLibrary;

namespace welreTix.netcore.DeviceInfo.Reports.JsonClasses
{
    public class LanUsageClass
    {
        public Guid AdaptorId { get; set; }
        public LanSpeedJsonClass Information { get; set; }
    }
}
