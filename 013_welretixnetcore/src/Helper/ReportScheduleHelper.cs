using welreTix.netcore.Enum;
using System;
using System.Collections.Generic;

namespace welreTix.netcore.Helper
{
    public static class ReportScheduleHelper
    {
        private static readonly object _lock = new();
        private static readonly Dictionary<string, DateTimeOffset> _nextDue = new();

        private static DateTimeOffset Now => DateTimeOffset.UtcNow;

        /// <summary>
        /// Returns true at most once per interval per key; a non-positive interval is never due.
        /// </summary>
        public static bool IsDue(string key, TimeSpan interval, TimeSpan? jitter = null)
        {
            if (interval <= TimeSpan.Zero) return false;

            var now = Now;

            lock (_lock)
            {
                // First call for a key only schedules: with jitter, the first run is delayed by
                // the jitter; without jitter, it is due immediately.
                if (!_nextDue.TryGetValue(key, out var next))
                {
                    var initial = now + (jitter ?? TimeSpan.Zero);
                    _nextDue[key] = initial;

                    if (jitter == null || jitter == TimeSpan.Zero)
                    {
                        if (now >= initial)
                        {
                            _nextDue[key] = initial + interval;
                            return true;
                        }
                    }

                    return false;
                }

                if (now < next) return false;

                // Advances from the scheduled time, not from now, so the cadence does not drift;
                // after a long gap the missed intervals are skipped so the next run lies in the future.
                long missed = (now - next).Ticks / interval.Ticks;
                _nextDue[key] = next + TimeSpan.FromTicks((missed + 1) * interval.Ticks);
                return true;
            }
        }

        public static bool IsDue(ReportsType type, int? secondsInterval, int? jitterSeconds = null)
        {
            if (!secondsInterval.HasValue || secondsInterval.Value <= 0)
                return false;

            // Each report type gets its own schedule entry, e.g. 3600 s with 30 s jitter first
            // fires 30 s after the first call.
            var key = $"Report::{type}";
            var interval = TimeSpan.FromSeconds(secondsInterval.Value);
            TimeSpan? jitter = jitterSeconds.HasValue && jitterSeconds.Value > 0
                ? TimeSpan.FromSeconds(jitterSeconds.Value)
                : null;

            return IsDue(key, interval, jitter);
        }
    }
}
