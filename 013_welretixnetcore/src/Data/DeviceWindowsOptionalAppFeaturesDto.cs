/*
 * Keeps a device's optional app features as JSON text, along with when they were last checked.
 */
using welreTix.netcore.Data;

using System;

namespace welreTix.netcore.Data
{
    public class DeviceWindowsOptionalAppFeaturesDto
    {
        public Guid DeviceId { get; set; }
        public string OptionalAppFeaturesJson { get; set; }
        public DateTimeOffset LastOptionalAppFeaturesCheck { get; set; }
    }
}
