/*
 * Holds a device's monitored and queued registry keys as text, when they were last updated, and
 * whether monitoring is active.
 */
using welreTix.netcore.Data;

using System;

namespace welreTix.netcore.Data
{
    public class DeviceRegistryMonitoringDto
    {
        public Guid DeviceId { get; set; }
        public string MonitoredRegistryKeys { get; set; }
        public string QuedRegistryKeys { get; set; }
        public DateTime LastUpdate { get; set; }
        public bool IsMonitoringActive { get; set; }
    }
}
