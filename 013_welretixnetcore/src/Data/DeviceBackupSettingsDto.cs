/*
 * Per-device backup settings: whether a backup exists and whether errors raise an incident.
 */
using welreTix.netcore.Data;

using System;

namespace welreTix.netcore.Data
{
    public class DeviceBackupSettingsDto
    {
        public Guid DeviceId { get; set; }
        public bool HasBackup { get; set; }
        public bool IncidentOnError { get; set; }
    }
}
