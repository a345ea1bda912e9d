/*
 * Stores a device's available updates of one update type as JSON, along with its current BIOS
 * settings text and last refresh time.
 */
using welreTix.netcore.Data;

using System;

namespace welreTix.netcore.Data
{
    public class DeviceUpdateStatusDto
    {
        public Guid DeviceId { get; set; }
        public DeviceUpdateType UpdateType { get; set; }
        public string AvailableUpdatesJson { get; set; }
        public string CurrentBIOSSettings { get; set; }
        public DateTimeOffset LastUpdated { get; set; }
    }
}
