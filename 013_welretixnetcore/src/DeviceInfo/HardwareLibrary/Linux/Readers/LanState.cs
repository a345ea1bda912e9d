/*
 * Event args for one network outcome: ChangedState true means online, false offline or failed,
 * null undetermined; SSID, MAC, IP and notes are also carried.
 */
using System;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers
{
    class LanState : EventArgs
    {
        public string SSID { get; set; }
        public string Mac { get; set; }
        public bool? ChangedState { get; set; }
        public string Details { get; set; }
        public bool HasSecurity { get; set; }
        public DateTime Time { get; set; }
        public bool IsLan { get; set; }
        public string IpAddress { get; set; }
    }
}
