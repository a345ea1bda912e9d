/*
 * Turns a Bluetooth RSSI in dB into a distance as 10^((-69 - rssi) / 100).
 */
using System;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary
{
    public static class Distance
    {
        /// <summary>
        /// rssi in db
        /// </summary>
        public static double GetDisctanceForBluetooth(double rssi)
        {
            // An RSSI of -69 gives 1 and -169 gives 10.
            return Math.Pow(10, (-69 - rssi) / 100);
        }
    }
}
