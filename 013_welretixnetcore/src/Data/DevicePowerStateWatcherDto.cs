/*
 * Tells whether an administrator logging on to the device should raise an incident.
 */
using welreTix.netcore.Data;

using System;

namespace welreTix.netcore.Data
{
    public class DevicePowerStateWatcherDto
    {
        public Guid DeviceId { get; set; }
        public bool IncidentOnAdminLogOn { get; set; }
    }
}
