/*
 * Stores a device's group policy backup as a string, stamped with its time.
 */
using welreTix.netcore.Data;

using System;

namespace welreTix.netcore.Data
{
    public class DeviceGpoBackupDto
    {
        public Guid DeviceId { get; set; }
        public string GpoBackupString { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
