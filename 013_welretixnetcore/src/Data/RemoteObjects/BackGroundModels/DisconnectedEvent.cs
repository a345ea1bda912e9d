/*
 * Records when a disconnect happened and the integer error code that came with it.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.BackGroundModels
{
    public class DisconnectedEvent
    {
        public DateTime Date { get; set; }

        public int Error { get; set; }
    }
}
