using welretix.netcore.DeviceInfo.HardwareLibrary.RawPacket;
using welretix.netcore.Enum;
using welretix.netcore.Interfaces;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using System.Net.WebSockets;

namespace welretix.netcore.DeviceInfo.Reports
{
    /// <summary>
    /// Holds no state, and implements no report interface.
    /// </summary>
    public class LanSpeedReport
    {
        public LanSpeedReport()
        {
        }
    }
}
