using System;

namespace welreTix.amt
{
    /// <summary>
    /// Class that describes a time limited offset for custom time zone offsets.
    /// </summary>
    public class DateTimeInterval
    {
        private int days;
        private int hours;
        private int minutes;
        /// <summary>
        /// Duration in days
        /// </summary>
        public int Days
        {
            get { return days; }
            set { if(value<0) { throw new Exception("Days must be >=0"); } days = value; }
        }
        /// <summary>
        /// Duration in hours
        /// </summary>
        public int Hours
        {
            get { return hours; }
            // Capped below a full day; larger spans go in Days, e.g. 30 hours as days 1, hours 6.
            set { if (value < 0 || value>23) { throw new Exception("Hours must be between 0-23"); } hours = value; }
        }
        /// <summary>
        /// Duration in minutes
        /// </summary>
        public int Minutes
        {
            get { return minutes; }
            set { if (value < 0 || value > 59) { throw new Exception("Minutes must be between 0-59"); } minutes = value; }
        }

        //Constructor
        public DateTimeInterval(int days, int hours, int minutes)
        {
            // Assigned through the properties, so their range checks also reject bad constructor
            // arguments.
            Days = days;
            Hours = hours;
            Minutes = minutes;
        }
    }
}
