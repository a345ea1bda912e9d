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
    }
}
