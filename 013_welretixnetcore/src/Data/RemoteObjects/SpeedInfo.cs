/*
 * Holds speed statistics (minimum, maximum, average and quality) and a time span whose start is
 * stamped when the object is created.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects
{
    public class SpeedInfo
    {
        public double MinSpeed { get; set; }
        public double MaxSpeed { get; set; }

        public double AvarageSpeed { get; set; }

        public double Quality { get; set; }
    }

    public class SpeedRate
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        /// <summary>
        /// StartTime takes the local DateTime.Now; EndTime keeps its default value until it is set.
        /// </summary>
        public SpeedRate()
        {
            StartTime = DateTime.Now;
        }
    }
}
