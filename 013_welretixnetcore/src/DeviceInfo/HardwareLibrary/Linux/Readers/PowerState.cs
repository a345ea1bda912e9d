/*
 * Holds one State value with nullable start and end times.
 */
using System;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers
{
    public class PowerState
    {
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public State Type { get; set; }


    }
}
