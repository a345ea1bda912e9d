/*
 * Updates a warn limit by its id with the current value and level and a long timestamp.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.Signalling
{
    public class WarnLimitUpdate
    {
        public Guid WarnlimitId { get; set; }

        public int CurrentValue { get; set; }

        public int CurrentLevel { get; set; }

        public long TimeStamp { get; set; }
    }
}
