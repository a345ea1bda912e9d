/*
 * An internal pair of lists holding LoggedPortition and PowerState entries, both typed from the
 * Linux readers namespace.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers;
using System.Collections.Generic;

namespace welreTix.netcore.Data
{
    class LinuxAuth
    {
        internal List<LoggedPortition> States { get; set; }
        internal List<PowerState> PowerStates { get; set; }
    }
}
