using welreTix.netcore.Enum;

namespace welreTix.netcore.Data
{
    public class WindowsUpdateDelayData
    {
        /// <summary>
        /// With the defaults of zero days and DateTime.MinValue, no delay is set.
        /// </summary>
        public int UpdateDelayDays { get; set; } = 0;
        public DateTime UpdateDelayCompareDate { get; set; } = DateTime.MinValue;
        /// <summary>
        /// The one update a delay job postpones, and when it was postponed.
        /// </summary>
        public Guid UpdateId { get; set; }
        public string UpdateName { get; set; }
        public string UpdateDescription { get; set; }
        public DateTime LastDelayDate { get; set; }
    }
}
