using System;
using System.Collections.Generic;

namespace welreTix.timetracking.Lib.Data
{
    /// <summary>
    /// Gateway
    /// </summary>
    public class GatewayReport
    {
        /// <summary>
        /// Gateway-Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// BasicDevice
        /// </summary>
        public BasicDeviceShortDto BasicDevice { get; set; }

        /// <summary>
        /// Scripts
        /// </summary>
        public List<ArtOfProgrammingDto> ArtOfProgrammings { get; set; }
    }
}
