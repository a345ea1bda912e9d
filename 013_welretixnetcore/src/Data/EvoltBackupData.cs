/*
 * One backup job result for a device: name, type, result, time, size, error and warning counts,
 * and logs. BackupSize is unsigned 64-bit, and JobTimeStamp is a DateTime without an offset.
 */
using System;
using System.Collections.Concurrent;

namespace welreTix.netcore.Data
{
    public class EvoltBackupData
    {
        public Guid JobId { get; set; }
        public Guid DeviceId { get; set; }
        public string JobName { get; set; }
        public string JobType { get; set; }
        public string JobResult { get; set; }
        public DateTime JobTimeStamp { get; set; }
        public UInt64 BackupSize { get; set; }
        public int JobErrors { get; set; }
        public int JobWarnings { get; set; }
        public string JobLog { get; set; }
        public string BackupAgentLog { get; set; }
        public int BackupState { get; set; }
    }
}
