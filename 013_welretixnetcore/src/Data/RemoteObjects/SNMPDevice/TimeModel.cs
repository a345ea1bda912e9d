using System;
using System.Collections.Generic;

namespace welreTix.netcore.Data.RemoteObjects.SNMPDevice
{
    /// <summary>
    /// Time plan of a basic-device limit: the weekdays and hour windows in which it is checked.
    /// </summary>
    public class TimeModel
    {
        public List<TimeDay> Days { get; set; } = new List<TimeDay>();
    }

    /// <summary>
    /// One day of a time plan. WeekDay counts from Monday = 0; a zero From/To means open-ended.
    /// </summary>
    public class TimeDay
    {
        public int WeekDay { get; set; }
        public TimeSpan From { get; set; }
        public TimeSpan To { get; set; }
    }
}
