/*
 * Collects fan speed samples per device into the shared GlobalData.FanSpeed dictionary and turns
 * them into a warn level for a given warn limit. ChangeLimitLevel reads fresh readings only while
 * GlobalData.FanSpeedSensor is set and appends them under each DeviceId. IsTicket then hands each
 * device's accumulated series to BayesForLimit.GetLimit. Calling IsTicket before any samples were
 * collected finds an empty dictionary and returns null.
 */
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace welreTix.netcore.DeviceInfo.Limits
{
    public class FanSpeedWarnLimitWindows : ILimit
    {
        public bool UseReverseValueOrder { get; set; } = true;

        public bool IsActivState { get; set; }

        private FanAvailabilityEnum[] PositiveStates = new FanAvailabilityEnum[]
        { FanAvailabilityEnum.In_Test, FanAvailabilityEnum.Reboot, FanAvailabilityEnum.RunningOrFullPower };

        public List<WarnLimitsDto> CurrWarnLimit { get; set; } = new List<WarnLimitsDto>();

        public bool ChangeLimitLevel()
        {
            if (GlobalData.FanSpeedSensor)
            {
                List<FanSpeedInfo> fanValues = FanSpeedInfo.GetFansValues();
                if (fanValues != null && fanValues.Count > 0)
                {
                    // Readings are grouped by DeviceId, so [(A,1200),(A,1250),(B,900)] appends
                    // 1200 and 1250 under A and 900 under B. A new key stores the list built here,
                    // which later calls extend, and nothing here removes old samples.
                    foreach (var itemGroup in fanValues.GroupBy(x => { return x.DeviceId; }))
                    {
                        List<double> values = itemGroup.Select(x => { return x.Speed; }).ToList();
                        if (GlobalData.FanSpeed.ContainsKey(itemGroup.Key))
                        {
                            GlobalData.FanSpeed[itemGroup.Key].AddRange(values);
                        }
                        else
                        {
                            GlobalData.FanSpeed.Add(itemGroup.Key, values);
                        }
                    }
                }
            }
            // Returns true whether or not anything was collected.
            return true;
        }


        /// <summary>
        /// prozent and the values of warnlimit.WarnlimitList are passed unchanged to
        /// BayesForLimit.GetLimit for every device series.
        /// </summary>
        public WarnLimitsDto IsTicket(WarnLimitsDto warnlimit, double prozent)
        {
            CurrWarnLimit = new List<WarnLimitsDto> { warnlimit };
            List<double> grenzwertMenge = new List<double>();
            foreach (KeyValuePair<string,List<double>> pair in GlobalData.FanSpeed)
            {
                grenzwertMenge = pair.Value;
                KeyValuePair<double, double> KeyValuePair = BayesForLimit.GetLimit(grenzwertMenge, prozent, WarnLimitsEnum.FanSpeedLimit, warnlimit.WarnlimitList.Select(x => x.Value).ToList());
                // Any Key above zero counts as a reached level, regardless of
                // warnlimit.CurrentLevel. The first device in dictionary order that qualifies
                // wins, and the remaining devices are not checked.
                if (KeyValuePair.Key > 0)
                {

                    warnlimit.CurrentValue = KeyValuePair.Value;

                    CurrWarnLimit = new List<WarnLimitsDto> { warnlimit };
                    // The device key and value are written into the passed-in warnlimit, but the
                    // returned copy carries the level and value and no Name.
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
