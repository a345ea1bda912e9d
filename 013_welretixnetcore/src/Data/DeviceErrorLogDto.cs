/*
 * One error log entry for a device; the timestamp may be absent, so it is nullable.
 */
using welreTix.netcore.Data;

using System;

namespace welreTix.netcore.Data
{
    public class DeviceErrorLogDto
    {
        public Guid DeviceId { get; set; }
        public DateTime? LogTimeStamp { get; set; }
        public string LogDescription { get; set; }
        public string LogData { get; set; }
    }
}
