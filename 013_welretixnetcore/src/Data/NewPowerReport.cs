/*
 * Reports a device's power state and IP address, with its heartbeat data embedded. IsLocal is
 * nullable and may stay unset.
 */
using welreTix.netcore.Enum;
using System;

namespace welreTix.netcore.Data
{
    public class NewPowerReport
    {
        public Guid DeviceId { get; set; }
        public string IPAddress { get; set; }
        public Boolean IsNBasicDevice { get; set; }
        public HeadHeartBeatData Data { get; set; }
        public int PowerState { get; set; }
        public bool? IsLocal { get; set; }
        
    }
}
