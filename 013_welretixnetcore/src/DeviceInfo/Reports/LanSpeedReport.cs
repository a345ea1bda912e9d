/*
 * Declares an empty LanSpeedReport class with only a parameterless constructor, no state and no
 * interface.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary.RawPacket;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using System.Net.WebSockets;

namespace welreTix.netcore.DeviceInfo.Reports
{
    public class LanSpeedReport
    {
        public LanSpeedReport()
        {
        }
    }
}
