using System.Net;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Snmp.Enums;

namespace welreTix.netcore.Controller.Recognizer.SNMP
{
    /// <summary>An agent found by discovery, with every version it answered to.</summary>
    public class SNMPBaseDevice
    {
        public IPEndPoint IPEnd { get; set; }
        public List<VersionCode> Code { get; set; }
    }

    /// <summary>A known SNMP device to read: its address, version and (for v3) credentials.</summary>
    public class SnmpDeviceInfo
    {
        public Guid DeviceID { get; set; }
        public string IpAddress { get; set; }
        public int Port { get; set; } = 161;
        public VersionCode Code { get; set; }
        public string UserName { get; set; }
        /// <summary>Auth password and privacy phrase joined by "!#Password#!".</summary>
        public string Password { get; set; }
    }
}
