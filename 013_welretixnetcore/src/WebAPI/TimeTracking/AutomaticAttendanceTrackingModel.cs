using System;

namespace welreTix.timetracking.Lib.Data
{
    /// <summary>
    /// Tracking Model
    /// </summary>
    public class AutomaticAttendanceTrackingModel
    {
        /// <summary>
        /// Tracking id
        /// </summary>
        public string TrackingId { get; set; }

        /// <summary>
        /// Time of clock
        /// </summary>
        public DateTimeOffset TimeStamp { get; set; }

        /// <summary>
        /// if filled this tracking is automatically entry or out entry (true = entry, false = exit)
        /// </summary>
        public bool? Entry { get; set; }
    }
}
