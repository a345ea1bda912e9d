namespace welreTix.netcore.S4aPMEventLog
{
    /// <summary>One sensor reading as WMIData keeps it in its WMI class.</summary>
    public class NewSubSensorList
    {
        public string SensorName { get; set; }
        public string Value { get; set; }
        public DateTime Time { get; set; }
    }
}
