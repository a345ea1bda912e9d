/*
 * Pairs a numeric value with a timestamp.
 */
using System;

namespace welreTix.RemoteHelper.Classes.SignalClasses
{
    public class CustomRate
    {
        public double Value { get; set; }
        public DateTime Stamp { get; set; }
    }
}
