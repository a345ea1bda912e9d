/*
 * Queries WMI's Win32_Fan class through one shared static searcher and turns each returned object
 * into a FanSpeedInfo, keeping only fans whose DesiredSpeed reads above zero. Each property is
 * read through converters that map null or unconvertible values to null, zero or the enum default,
 * so one bad field gives that fan a default value. If the query itself fails,
 * GlobalData.FanSpeedSensor is set to false and an empty list is returned.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.Extensions.Logging;
using welreTix.netcore.Enum;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows
{
    public class FanSpeedInfo
    {
        public FanAvailabilityEnum Avalability { get; set; }
        public double Speed { get; set; }
        public string Status { get; set; }
        public string DeviceId {  get; set; }

        /// <summary>
        /// Created once for the type and reused, so every call to GetFansValues runs this same
        /// query through it.
        /// </summary>
        static private System.Management.ManagementObjectSearcher mos1 = new System.Management.ManagementObjectSearcher(@"root\cimv2", "SELECT * FROM Win32_Fan");
        public static List<FanSpeedInfo> GetFansValues()
        {
            var result = new List<FanSpeedInfo>();
            try
            {
                using ManagementObjectCollection managementObjectCollection = mos1.Get();
                foreach (ManagementObject managementObject in managementObjectCollection)
                {
                    try
                    {
                        var info = new FanSpeedInfo
                        {
                            Avalability = TryGetEnum<FanAvailabilityEnum>(managementObject["Availability"]),
                            Speed = TryGetInt64(managementObject["DesiredSpeed"]),
                            DeviceId = TryGetString(managementObject["DeviceID"]),
                            Status = TryGetString(managementObject["Status"])
                        };

                        // A null or unconvertible DesiredSpeed becomes 0 here, so those fans are
                        // dropped along with ones reporting zero.
                        if (info.Speed > 0)
                        {
                            result.Add(info);
                        }
                    }
                    catch (Exception itemEx)
                    {
                        // An exception on one object skips only that fan; the loop carries on with
                        // the rest.
                        GlobalData.logger.LogDebug("GetFansValues item skipped: {message}", itemEx.Message);
                    }
                }
            }
            catch (ManagementException wmiEx) when (wmiEx.ErrorCode == ManagementStatus.InvalidClass ||
                                                     wmiEx.ErrorCode == ManagementStatus.InvalidQuery ||
                                                     wmiEx.ErrorCode == ManagementStatus.InvalidQueryType)
            {
                // A missing class or rejected query is treated as no fan support and only logged
                // at debug level; other failures log a warning, and both paths clear the sensor
                // flag.
                GlobalData.FanSpeedSensor = false;
                GlobalData.logger.LogDebug("GetFansValues: fan WMI not available on this system.");
            }
            catch (Exception ex)
            {
                GlobalData.FanSpeedSensor = false;
                GlobalData.logger.LogWarning("GetFansValues failed: {message}", ex.Message);
            }

            return result;
        }

        private static string TryGetString(object? value)
        {
            return value == null ? null : value.ToString();
        }

        private static long TryGetInt64(object? value)
        {
            try
            {
                return value == null ? 0 : Convert.ToInt64(value);
            }
            catch
            {
                return 0;
            }
        }

        private static T TryGetEnum<T>(object? value) where T : struct
        {
            try
            {
                if (value == null) return default(T);
                // A raw value such as 3 becomes the enum value 3 even if no member is named for
                // it; a non-integral value throws and falls back to default.
                return (T)System.Enum.ToObject(typeof(T), value);
            }
            catch
            {
                return default(T);
            }
        }
    }
}
