/*
 * Holds two optional LAN speed measurements, PureSpeed and Speed, of the same shape.
 */
using welreTix.netcore.DeviceInfo.Reports.JsonClasses;

namespace welreTix.netcore.DeviceInfo.Reports
{
    public class SpeedCheckReport
    {
        public LanSpeedJsonClass? PureSpeed
        {
            get; set;
        }
        public LanSpeedJsonClass? Speed
        {
            get; set;
        }
    }
}
