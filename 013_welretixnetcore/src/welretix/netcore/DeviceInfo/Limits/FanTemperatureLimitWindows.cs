/*
 * Temperature warning limit. ChangeLimitLevel appends CPU temperature readings per device ID into
 * the shared GlobalData.TempFanZoneUsage. IsTicket passes those accumulated samples to
 * BayesForLimit.GetLimit against the limit's thresholds. IsTicket only sees data after
 * ChangeLimitLevel has filled the dictionary.
 */
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;

namespace welreTix.netcore.DeviceInfo.Limits
{
    public class FanTemperatureLimitWindows : ILimit
    {
        public List<WarnLimitsDto> CurrWarnLimit { get; set; } = [];

        public bool IsActivState { get; set; }

        public bool ChangeLimitLevel()
        {
            // The method returns true whether or not the sensor flag is set or any readings
            // arrive.
            if (GlobalData.FanTempSensor)
            {
                var tempInfos = TempInfo.GetCpuTemperatureMeasure();
                if (tempInfos is { Count: > 0 })
                {
                    // Readings are grouped by DeviceId and appended, so the lists only grow across
                    // calls. For example, "CPU0" holding [50, 52] plus a new reading of 55 becomes
                    // [50, 52, 55].
                    var measures = tempInfos.GroupBy(x => x.DeviceId);

                    foreach (var measure in measures)
                    {
                        var values = measure.Select(x => x.TemperatureValue).ToList();
                        if (GlobalData.TempFanZoneUsage.ContainsKey(measure.Key))
                        {
                            GlobalData.TempFanZoneUsage[measure.Key].AddRange(values);
                        }
                        else
                        {
                            GlobalData.TempFanZoneUsage.Add(measure.Key, values);
                        }
                    }
                }
            }

            return true;
        }

        public WarnLimitsDto IsTicket(WarnLimitsDto warnlimit, double prozent)
        {
            // CurrWarnLimit is replaced on every call by a list holding only this limit.
            CurrWarnLimit = [warnlimit];

            // An unnamed limit scans the zones in dictionary order, and the first zone whose
            // computed level exceeds CurrentLevel wins. Writing that zone into warnlimit.Name
            // sends later calls for the same object down the named branch.
            if (string.IsNullOrEmpty(warnlimit.Name))
                foreach (var limit in GlobalData.TempFanZoneUsage)
                {
                    var result = BayesForLimit.GetLimit(limit.Value, prozent, WarnLimitsEnum.TempWarnlimit,
                        warnlimit.WarnlimitList.Select(x => x.Value).ToList());

                    // The result's Key is the computed level and its Value the measured value. A
                    // copy is returned only when the level rises above the stored one; otherwise
                    // the loop moves on to the next zone.
                    if (result.Key > warnlimit.CurrentLevel)
                    {
                        warnlimit.CurrentValue = result.Value;
                        warnlimit.Name = limit.Key;
                        return new WarnLimitsDto
                        {
                            WarnlimitList = warnlimit.WarnlimitList,
                            CurrentLevel = (int)result.Key,
                            CurrentValue = warnlimit.CurrentValue,
                            DeviceId = warnlimit.DeviceId,
                            Id = warnlimit.Id,
                            IsActive = warnlimit.IsActive
                        };
                    }
                }

            else
                if (GlobalData.TempFanZoneUsage.ContainsKey(warnlimit.Name))
                {
                    // A named limit checks only its own zone. It returns null when that zone has
                    // no samples yet or when the level does not rise.
                    var result = BayesForLimit.GetLimit(GlobalData.TempFanZoneUsage[warnlimit.Name], prozent,
                        WarnLimitsEnum.TempWarnlimit,
                        warnlimit.WarnlimitList.Select(x => x.Value).ToList());

                    if (result.Key > warnlimit.CurrentLevel)
                    {
                        warnlimit.CurrentValue = result.Value;
                        return new WarnLimitsDto
                        {
                            WarnlimitList = warnlimit.WarnlimitList,
                            CurrentLevel = (int)result.Key,
                            CurrentValue = warnlimit.CurrentValue,
                            DeviceId = warnlimit.DeviceId,
                            Id = warnlimit.Id,
                            IsActive = warnlimit.IsActive,
                            Type = warnlimit.Type
                        };
                    }
                    return null;
                }

            return null;

        }
    }
}
