/*
 * Plain data record holding one device's integer power state at a timestamp.
 */
using System;

namespace welreTix.netcore.Enum
{
    public class DevicePowerState
    {
        public Guid Id { get; set; }

        public Guid DeviceId { get; set; }

        public long TimeStamp { get; set; }

        public int Powerstate { get; set; }

    }
}
