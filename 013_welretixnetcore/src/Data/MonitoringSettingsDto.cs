/*
 * Stores monitoring settings as JSON text for one customer and device type.
 */
using System;

namespace welreTix.netcore.Data
{
    public class MonitoringSettingsDto
    {
        public Guid CustomerId { get; set; }
        public DeviceType DeviceType { get; set; }
        public string MonitoringJson { get; set; }
    }
}
