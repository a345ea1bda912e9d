/*
 * Collects CPU temperature readings per device into GlobalData.TempFanZoneUsage and derives a warn
 * level from them. ChangeLimitLevel appends new readings, grouped by DeviceId, only while
 * GlobalData.FanTempSensor is set, and always returns true. IsTicket evaluates either the single
 * series named by warnlimit.Name or, when no name is set, each series in turn. It returns a new
 * WarnLimitsDto only when BayesForLimit.GetLimit reports a level above warnlimit.CurrentLevel, and
 * null otherwise.
 */
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;

namespace welreTix.netcore.DeviceInfo.Limits
{
    public class FanTemperatureLimit : ILimit
    {
        public bool UseReverseValueOrder { get; set; } = false;


        public bool IsActivState { get; set; }


        public bool ChangeLimitLevel()
        {
            if (GlobalData.FanTempSensor)
            {
                List<TempInfo> fanValues = TempInfoHelper.GetCpuTemperatureMeasure();
                if (fanValues != null && fanValues.Count > 0)
                {

                    // Each DeviceId group's readings are appended to its existing list, or the
                    // freshly built list becomes the stored entry. Entries only grow here.
                    foreach (var itemGroup in fanValues.GroupBy(x => { return x.DeviceId; }))
                    {
                        List<double> values = itemGroup.Select(x => { return x.TemperatureValue; }).ToList();

                        if (GlobalData.TempFanZoneUsage.ContainsKey(itemGroup.Key))
                        {
                            GlobalData.TempFanZoneUsage[itemGroup.Key].AddRange(values);
                        }
                        else
                        {
                            GlobalData.TempFanZoneUsage.Add(itemGroup.Key, values);
                        }
                    }
                }
            }
            return true;
        }


        public WarnLimitsDto IsTicket(WarnLimitsDto warnlimit, double prozent)
        {

            // CurrWarnLimit is replaced on every call, so it holds only the most recent warnlimit.
            CurrWarnLimit = new List<WarnLimitsDto> { warnlimit };

            // With a Name the search is limited to that one series. An unknown name gives null
            // rather than falling back to the loop below.
            if (!string.IsNullOrEmpty(warnlimit.Name))
            {

                if (GlobalData.TempFanZoneUsage.ContainsKey(warnlimit.Name))
                {

                    KeyValuePair<double, double> limit = BayesForLimit.GetLimit(GlobalData.TempFanZoneUsage[warnlimit.Name], prozent, WarnLimitsEnum.TempWarnlimit, warnlimit.WarnlimitList.Select(x => x.Value).ToList());

                    // Requiring a strictly higher level means a limit already at level 2 yields
                    // null while the series still maps to 2. Only a rise to 3 produces a result.
                    if (limit.Key > warnlimit.CurrentLevel)
                    {
                        warnlimit.CurrentValue = limit.Value;

                        return new WarnLimitsDto()
                        {
                            WarnlimitList = warnlimit.WarnlimitList,
                            CurrentLevel = (int)limit.Key,
                            CurrentValue = limit.Value,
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
            else
            {
                // Without a Name, the first series in dictionary order whose level exceeds
                // CurrentLevel wins. Its key is stored in warnlimit.Name, so passing the same
                // object again takes the named branch.
                foreach (KeyValuePair<string, List<double>> pair in GlobalData.TempFanZoneUsage)
                {
                    KeyValuePair<double, double> KeyValuePair = BayesForLimit.GetLimit(pair.Value, prozent, WarnLimitsEnum.TempWarnlimit, warnlimit.WarnlimitList.Select(x => x.Value).ToList());

                    if (KeyValuePair.Key > warnlimit.CurrentLevel)
                    {
                        warnlimit.CurrentValue = KeyValuePair.Value;
                        warnlimit.Name = pair.Key;
                        return new WarnLimitsDto()
                        {
                            WarnlimitList = warnlimit.WarnlimitList,
                            CurrentLevel = (int)KeyValuePair.Key,
                            CurrentValue = warnlimit.CurrentValue,
                            DeviceId = warnlimit.DeviceId,
                            Id = warnlimit.Id,
                            IsActive = warnlimit.IsActive,
                            Type = warnlimit.Type
                        };

                    }
                }

                return null;
            }

        }


        public List<WarnLimitsDto> CurrWarnLimit { get; set; } = new List<WarnLimitsDto>();

    }
}
