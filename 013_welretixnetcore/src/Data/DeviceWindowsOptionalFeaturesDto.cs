/*
 * Keeps a device's optional features as JSON text and when they were last checked.
 */
using welreTix.netcore.Data;

using System;

namespace welreTix.netcore.Data
{
    public class DeviceWindowsOptionalFeaturesDto
    {
        public Guid DeviceId { get; set; }
        public string OptionalFeaturesJson { get; set; }
        public DateTimeOffset LastOptionalFeaturesCheck { get; set; }
    }
}
