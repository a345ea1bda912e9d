using System;

namespace welreTix.timetracking.Lib.Data
{
    /// <summary>
    /// Transporter for the verified rfid tag model
    /// </summary>
    public class VerifiedTag
    {
        /// <summary>
        /// Tag EPC string; together with TagLocation it is the lookup key into the verified tag
        /// list.
        /// </summary>
        public string TagId { get; set; }

        public Guid TagLocation { get; set; }

        public bool TagAvailable { get; set; }

        /// <summary>
        /// Time of the last accepted read; a repeat read within 10 seconds of it is ignored.
        /// </summary>
        public DateTimeOffset TagTrackingTime { get; set; }

        public Guid TagReaderId { get; set; }
    }
}
