/*
 * Records whether a device has an update available, the update details as JSON text, and when this
 * was last refreshed.
 */
using welreTix.netcore.Data;

using System;

namespace welreTix.netcore.Data
{
    public class DeskUpdateStatusDto
    {
        public Guid DeviceId { get; set; }
        public bool DeskUpdateAvailable { get; set; }
        public string UpdateJson { get; set; }
        public DateTimeOffset LastUpdated { get; set; }
    }
}
