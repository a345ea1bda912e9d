/*
 * Keeps per-device hard disk temperature series in GlobalData.TempHddUsage and checks them against
 * a warn limit. ChangeLimitLevel appends readings from
 * TempInfoHelper.GetHardDiscTemperatureMeasure, grouped by DeviceId, when GlobalData.HddTempSensor
 * is set. IsTicket first records the warnlimit in CurrWarnLimit. It then scores either the named
 * series or each series in turn through BayesForLimit.GetLimit, returning a new WarnLimitsDto only
 * for a level above warnlimit.CurrentLevel.
 */
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;

namespace welreTix.netcore.DeviceInfo.Limits
{

    public class HddTempWarnLimitWindows : ILimit
    {
        public bool UseReverseValueOrder { get; set; } = false;

        public List<WarnLimitsDto> CurrWarnLimit { get; set; } = new List<WarnLimitsDto>();

        public bool IsActivState { get; set; }

        public bool ChangeLimitLevel()
        {
            if (GlobalData.HddTempSensor)
            {
                List<TempInfo> fanValues = TempInfoHelper.GetHardDiscTemperatureMeasure();
                if (fanValues != null && fanValues.Count > 0)
                {

                    // Readings with the same DeviceId are appended together to that device's list.
                    // An unseen device gets the list built here as its entry.
                    foreach (var itemGroup in fanValues.GroupBy(x => { return x.DeviceId; }))
                    {
                        List<double> values = itemGroup.Select(x => { return x.TemperatureValue; }).ToList();
                        if (GlobalData.TempHddUsage.ContainsKey(itemGroup.Key))
                        {
                            GlobalData.TempHddUsage[itemGroup.Key].AddRange(values);
                        }
                        else
                        {
                            GlobalData.TempHddUsage.Add(itemGroup.Key, values);
                        }
                    }
                }
            }
            // Always reports true, also when the sensor flag is off and nothing was read.
            return true;
        }

        public WarnLimitsDto IsTicket(WarnLimitsDto warnlimit, double prozent)
        {
            // A list holding exactly one entry with an empty Guid is replaced by the incoming
            // limit. Otherwise the limit is added unless an entry with the same Id is already
            // present, so CurrWarnLimit gathers one entry per Id across calls. The list starts
            // empty, so the first call takes the else branch and adds.
            if (CurrWarnLimit.Count == 1 && CurrWarnLimit[0].Id == Guid.Empty)
            {
                CurrWarnLimit = new List<WarnLimitsDto> { warnlimit };
            }
            else { 
                var curr = CurrWarnLimit.FirstOrDefault(y=>y.Id == warnlimit.Id);
                if (curr != null)
                {

                }
                else
                {
                    CurrWarnLimit.Add(warnlimit);
                }
            }

            // A set Name restricts the check to that device's series, and an unknown name returns
            // null without trying the others.
            if (!string.IsNullOrEmpty(warnlimit.Name))
            {

                if (GlobalData.TempHddUsage.ContainsKey(warnlimit.Name))
                {

                    KeyValuePair<double, double> limit = BayesForLimit.GetLimit(GlobalData.TempHddUsage[warnlimit.Name], prozent, WarnLimitsEnum.HddTempWarnLimit, warnlimit.WarnlimitList.Select(x => x.Value).ToList());

                    if (limit.Key > warnlimit.CurrentLevel)
                    {

                        // On this path the passed-in warnlimit is not updated, and the value
                        // reaches the caller only through the returned object.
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
                foreach (KeyValuePair<string, List<double>> pair in GlobalData.TempHddUsage)
                {
                    KeyValuePair<double, double> KeyValuePair = BayesForLimit.GetLimit(pair.Value, prozent, WarnLimitsEnum.HddTempWarnLimit, warnlimit.WarnlimitList.Select(x => x.Value).ToList());

                    // The first series in dictionary order above CurrentLevel wins. Its key and
                    // value are written into warnlimit, so a later call with the same object takes
                    // the named branch.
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
    }
}
