/*
 * One watched event log of a device, with an active flag and the search patterns applied to it.
 */
using System;
using System.Collections.Generic;

namespace welreTix.netcore.Data
{
    public class EventLogDataDto
    {
        public Guid EventLogDataId { get; set; }
        public Guid DeviceId { get; set; }
        public string EventlogString { get; set; }
        public string EventlogName { get; set; }
        public bool EventlogActive { get; set; }

        public List<EventLogSearchPatternDto>EventlogPatterns { get; set; }
    }
}
