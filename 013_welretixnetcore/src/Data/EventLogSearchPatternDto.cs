/*
 * A search pattern for event log entries, typed by the standard EventLogEntryType with an optional
 * event id, plus a result record that links a matched pattern to its log setting with a message.
 */
using System;
using System.Diagnostics;

namespace welreTix.netcore.Data
{
    public class EventLogSearchPatternDto
    {
        public Guid EventLogSearchPatternId { get; set; }
        public EventLogEntryType PatternType { get; set; }
        public string PatternJson { get; set; }
        public bool PatternIncident { get; set; }
        public bool PatternLog { get; set; }
        public int? PatternEventId { get; set; }
    }

    public class EventLogSearchPatternResultDto
    {
        public Guid EventLogSearchPatternId { get; set; }
        public Guid EventLogDataId { get; set; }
        public EventLogEntryType PatternType { get; set; }
        public string PatternResultMessage { get; set; }
    }
}
