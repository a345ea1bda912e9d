/*
 * Holds a user's name, admin flag and nullable login and logout times, plus an internal nullable
 * AtWait flag and a session count.
 */
using System;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.Readers
{
    public class LoggedPortition
    {
        public DateTime? Logged { get; set; }
        public DateTime? LoggedOut { get; set; }
        public string Name { get; set; }
        public bool IsAdmin { get; set; }
        internal bool? AtWait { get; set; }
        internal int SessionsNumber { get; set; }
    }
}
