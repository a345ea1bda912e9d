/*
 * Groups a list of DeviceToPing entries with alternative IP strings and two gateway flags.
 */
using System.Collections.Generic;

namespace welreTix.netcore.Data
{
    public class ManagementModel
    {
        public List<DeviceToPing> BasicDevices { get; set; }
        public bool IsGateway { get; set; }
        public List<string> AlternativeIps { get; set; }
        public bool IsOfflineGateway { get; set; }
    }
}
