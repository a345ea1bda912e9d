namespace welreTix.netcore.Data
{
    /// <summary>
    /// The battery state sent with the heartbeat (as JSON).
    /// </summary>
    public class BatteryInfo
    {
        public int BatteryLevel { get; set; }
        public BatteryStatusInfo BatteryStatusInfo { get; set; }
        public BatteryPowerConnection BatteryPowerConnection { get; set; }
        public EnergySaverMode EnergySaverMode { get; set; }
    }
}
