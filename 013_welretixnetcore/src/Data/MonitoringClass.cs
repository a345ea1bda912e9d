/*
 * Holds one nullable integer per monitoring task, from hardware and usage reports through
 * temperature, adapter and warn-limit monitoring to DayWatch. Every member is int?, so null marks
 * a task that has no value set, which is distinct from zero.
 */
namespace welreTix.netcore.Data
{
    public class MonitoringClass
    {
        public int? HardwareReport { get; set; }
        public int? UsageReport { get; set; }
        public int? AdReport { get; set; }
        public int? DetailedHardwareReport { get; set; }
        public int? GatewayPing { get; set; }
        public int? HeartBeat { get; set; }
        public int? UpdateDevice { get; set; }
        public int? EvoltBackupReport { get; set; }
        public int? ProcessReport { get; set; }
        public int? ServiceReport { get; set; }
        public int? SoftwareReport { get; set; }
        public int? GpoReport { get; set; }
        public int? DriverReport { get; set; }
        public int? IntelSysInfoReport { get; set; }
        public int? WebsiteAvailabilityReport { get; set; }
        public int? TemperatureReport { get; set; }
        public int? AdapterMonitoring { get; set; }
        public int? WarnlimitMonitoring { get; set; }
        public int? DayWatch { get; set; }
    }
}
