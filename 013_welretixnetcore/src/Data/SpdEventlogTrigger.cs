/*
 * Names an event log and a query flag, with a list of EventlogTrigger entries. Each entry has an
 * integer id plus category and type strings.
 */
using System.Collections.Generic;

namespace welreTix.netcore.Data
{
    public class SpdEventlogTrigger
    {
        public string EventlogName { get; set; }

        public bool QueryEvent { get; set; }

        public List<EventlogTrigger> EventlogTriggers { get; set; }
    }

    public class EventlogTrigger
    {
        public int TriggerId { get; set; }

        public string TriggerCategory { get; set; }

        public string TriggerType { get; set; }
    }
}
