using System;

namespace welreTix.timetracking.Lib.Data
{
    /// <summary>
    /// A reference mapping to a location
    /// </summary>
    public class AttendanceLocationReferenceMappingDto
    {
        /// <summary>
        /// Mapping key
        /// </summary>
        public Guid MappingKey { get; set; }

        /// <summary>
        /// reference id
        /// </summary>
        public Guid ReferenceID { get; set; }

        /// <summary>
        /// reference class
        /// </summary>
        public AttendanceLocationReferenceMappingType ReferenceClass { get; set; }

        /// <summary>
        /// Location id
        /// </summary>
        public Guid LocationID { get; set; }
    }
}
