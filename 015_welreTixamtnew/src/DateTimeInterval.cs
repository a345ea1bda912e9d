/*
 * Holds a non-negative span of days, hours and minutes. Each setter throws on an out-of-range
 * value, so building an instance validates all three parts.
 */
using System;
using Intel.Management.Wsman;
using Intel.Management;
using Intel.Manageability.BootControl;
namespace welreTix.amtnew
{
    public class DateTimeInterval
    {
        private int days;
        private int hours;
        private int minutes;

        public int Days
        {
            get
            {
                return days;
            }
            set
            {
                // Days has no upper bound, while hours and minutes are capped. So 90 minutes must
                // be given as hours 1 and minutes 30.
                if (value < 0)
                {
                    throw new Exception("Days must be >=0");
                }
                days = value;
            }
        }

        public int Hours
        {
            get
            {
                return hours;
            }
            set
            {
                if (value < 0 || value > 23)
                {
                    throw new Exception("Hours must be between 0-23");
                }
                hours = value;
            }
        }

        public int Minutes
        {
            get
            {
                return minutes;
            }
            set
            {
                if (value < 0 || value > 59 )
                {
                    throw new Exception("Minutes must be between 0-59");
                }
                minutes = value;
            }
        }
        public DateTimeInterval(int days, int hours, int minutes)
        {
            // Assigning through the properties rather than the fields makes the constructor throw
            // on input such as (1, 24, 0).
            this.Days = days;
            this.Hours = hours;
            this.Minutes = minutes;
        }
    }
}
