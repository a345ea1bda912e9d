using System;

namespace welreTix.timetracking.Lib.Data
{
    /// <summary>
    /// A java script command
    /// </summary>
    public class ArtOfProgrammingDto
    {
        /// <summary>
        /// ArtOfProgramming Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Script code
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// Execution time of the first run
        /// </summary>
        public int? Delay { get; set; }

        /// <summary>
        /// Accpet object
        /// </summary>
        public string AcceptBasicDeviceJson { get; set; }

        /// <summary>
        /// The Message payload type
        /// </summary>
        public ArtOfProgrammingType Type { get; set; }
    }
}
