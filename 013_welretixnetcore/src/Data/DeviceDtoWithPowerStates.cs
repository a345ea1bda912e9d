/*
 * Pairs a full DeviceDto with a list of integer power states.
 */
using System.Collections.Generic;

namespace welreTix.netcore.Data
{
    public class DeviceDtoWithPowerStates
    {
        public DeviceDto DeviceDto { get; set; }
        public List<int> State { get; set; }
    }
}
