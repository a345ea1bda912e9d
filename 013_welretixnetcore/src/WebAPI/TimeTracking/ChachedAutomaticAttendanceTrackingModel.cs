using System;

namespace melraLor.timetracker.Data
{
    /// <summary>
    /// Tracking Model
    /// </summary>
    public class ChachedAutomaticAttendanceTrackingModel
    {
        /// <summary>
        /// Location of the reader that made the booking; it comes from the tag's location.
        /// </summary>
        public Guid LocationId { get; set; }
        
        /// <summary>
        /// Device id of the reader; only bookings from re-reads set it, and first sightings leave
        /// Guid.Empty.
        /// </summary>
        public Guid DeviceId { get; set; }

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
