using welreTix.netcore.Enum;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// A warn limit of this device: its levels (WarnlimitList), the level reached and the last measured value.
    /// </summary>
    public class WarnLimitsDto
    {
        public Guid Id { get; set; }
        public Guid DeviceId { get; set; }
        public string Name { get; set; }
        public string HddInfo { get; set; }
        public WarnLimitsEnum Type { get; set; }
        public bool IsActive { get; set; }
        public int CurrentLevel { get; set; }
        public double CurrentValue { get; set; }
        public long Timestamp { get; set; }
        public List<WarnLimit> WarnlimitList { get; set; }
    }
}
