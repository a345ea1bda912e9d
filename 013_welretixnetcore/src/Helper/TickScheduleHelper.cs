namespace welreTix.netcore.Helper
{
    /// <summary>
    /// Provides shared helper methods for interval-based execution based on the global 60-second tick.
    /// </summary>
    public static class TickScheduleHelper
    {
        /// <summary>
        /// Determines whether an interval is due for the current tick count.
        /// </summary>
        /// <param name="tickCount">
        /// The current 60-second tick count.
        /// </param>
        /// <param name="interval">
        /// The interval expressed in ticks.
        /// </param>
        /// <param name="jitter">
        /// An optional offset added before the modulo calculation.
        /// </param>
        /// <returns>
        /// <see langword="true"/> when the current tick is due; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool IsDueWithJitter(int tickCount, int? interval, int jitter)
        {
            // A missing or non-positive interval is never due, which also prevents a modulo by
            // zero.
            if (!interval.HasValue || interval.Value <= 0)
            {
                return false;
            }

            var intervalValue = interval.Value;

            // A jitter outside 0 to interval-1 is treated as 0 and does not wrap around.
            if (jitter < 0 || jitter >= intervalValue)
            {
                jitter = 0;
            }

            // For example, with interval 5 and jitter 2, the ticks that are due are 3, 8, 13 and
            // so on. With jitter 0 they are 0, 5, 10.
            return (tickCount + jitter) % intervalValue == 0;
        }
    }
}
