/*
 * Snapshot of one process: names, path, id, peak working set and private memory as 64-bit counts,
 * CPU times that may be null, and start time.
 */
using System;

namespace welreTix.netcore.DeviceInfo.Reports.JsonClasses
{
    public class ProcessJson
    {
        public string? ProcessName { get; set; }
        public string? InternalProcessName { get; set; }
        public string? ProcessPath { get; set; }
        public int Id { get; set; }
        public long PeakWorkingSet64 { get; set; }
        public long PrivateMemorySize64 { get; set; }
        public TimeSpan? UserProcessorTime { get; set; }
        public TimeSpan? TotalProcessorTime { get; set; }
        public DateTime StartTime { get; set; }
    }
}
