using System;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// An event-log entry that matched a watched pattern, as sent to the backend.
    /// </summary>
    public class WindowsEventLog
    {
        public Guid DeviceId { get; set; }
        public Guid EventLogDataId { get; set; }
        public Guid EventPatternId { get; set; }
        public string WindowsEventLogSource { get; set; }
        public string WindowsEventLogName { get; set; }
        public string WindowsEventLogMessage { get; set; }
        public long WindowsEventLogTimestamp { get; set; }
    }
}
