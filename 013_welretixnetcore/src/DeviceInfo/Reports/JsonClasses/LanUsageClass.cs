using System;

using welretix.netcore.DeviceInfo.HardwareLibrary;

namespace welretix.netcore.DeviceInfo.Reports.JsonClasses
{
    /// <summary>
    /// Links a speed measurement to the adapter identified by AdaptorId.
    /// </summary>
    public class LanUsageClass
    {
        public Guid AdaptorId { get; set; }
        public LanSpeedJsonClass Information { get; set; }
    }
}
