/*
 * Describes one display: availability text, screen height and width, monitor and work areas as
 * native Rect values, and its scale factor.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows.MarshalObject.User32;

namespace welreTix.netcore.Data
{
    public class DisplayInfoData
    {
        public string Availability { get; set; }
        public int ScreenHeight { get; set; }
        public int ScreenWidth { get; set; }
        public Rect MonitorArea { get; set; }
        public Rect WorkArea { get; set; }
        public double Scale { get; set; }
    }
}
