/*
 * Reads values from the Linux thermal zone entries under /sys/class/thermal and returns them as
 * TempInfo objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux
{
    public class TempInfoHelper
    {
        public static List<TempInfo> GetCpuTemperatureMeasure()
        {
            return GetCpuValLinux();

        }
        /// <summary>
        /// Get temperatures of the thermal zones, linux only
        /// </summary>
        /// <returns></returns>
        private static List<TempInfo> GetCpuValLinux()
        {
            // Each entry returned for the thermal_zone prefix is read through its temp file.
            // Entries with missing, non-numeric, zero or negative values are skipped, so the list
            // can be empty.
            var dirs = LinuxUtils.GetDirectory("/sys/class/thermal/thermal_zone");
            var _cpuTemperature = new List<TempInfo>();
            if (dirs.Length > 0)
            {
                foreach (var item in dirs)
                {
                    var _value = LinuxUtils.GetFile(item + "/temp");
                    
                    if (_value != null && long.TryParse(_value, out long _val) && _val > 0)
                    {

                        // DeviceId is the last path segment, such as thermal_zone0, and the raw
                        // value is integer-divided by 100, so 45000 is stored as 450.
                        _cpuTemperature.Add(new TempInfo() { DeviceId = item.Split("/").LastOrDefault(), IsActive = true, TemperatureValue = _val / 100 });

                    }


                }
            }
            return _cpuTemperature;

        }
    }
}
