/*
 * Records when an error occurred, its integer code, and whether it was marked fatal.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.BackGroundModels
{
    public class ErrorEvent
    {
        public DateTime Date { get; set; }

        public int ErrorCode { get; set; }

        public bool IsFatal { get; set; }
    }
}
