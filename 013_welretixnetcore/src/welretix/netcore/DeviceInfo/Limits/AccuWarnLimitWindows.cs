/*
 * Tracks remaining battery charge on Windows and decides whether a battery warning limit is
 * reached. ChangeLimitLevel samples batteries that are not in a charging or charged state and
 * appends their EstimatedChargeRemaining values to the shared GlobalData.AccuUsage history, keyed
 * by battery name. IsTicket passes that history, the given percentage and the limit's threshold
 * values to BayesForLimit.GetLimit, and turns a positive level into a new WarnLimitsDto. IsTicket
 * finds data only after ChangeLimitLevel has added samples for a battery.
 */
namespace welreTix.netcore.DeviceInfo.Limits
{
    using System.Collections.Generic;
    using System.Linq;
    using welreTix.netcore.DeviceInfo.HardwareLibrary;
    using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;
    using welreTix.netcore.Data;
    using welreTix.netcore.Enum;
    using welreTix.netcore.Interfaces;

    public class AccuWarnLimitWindows : ILimit
    {
        public bool IsActivState { get; set; }
        public List<WarnLimitsDto> CurrWarnLimit { get; set; } = new List<WarnLimitsDto>();

        /// <summary>
        /// Batteries in any of these states are skipped, so only readings taken while a battery is
        /// in some other state enter the history.
        /// </summary>
        private BatteryStatusEnum[] _rightStates = new[] { BatteryStatusEnum.Charging, BatteryStatusEnum.FullyCharged, BatteryStatusEnum.PartiallyCharged, BatteryStatusEnum.FullyCharged, BatteryStatusEnum.Charging_and_High };


        /// <summary>
        /// Returns true whether or not any samples were added. Each call extends the existing list
        /// for a name instead of replacing it, and batteries that share a name pool their readings
        /// in one list.
        /// </summary>
        public bool ChangeLimitLevel()
        {
            var accuinfos = AccuInfo.GetAccumulators();
            if (accuinfos != null && accuinfos.Count > 0)
            {
                accuinfos = accuinfos.Where(x => !_rightStates.Contains(x.BatteryStatus)).ToList();
                if (accuinfos.Count > 0)
                {
                    foreach (var accus in accuinfos.GroupBy(x => x.Name))
                    {
                        var accault = accus.Select(x => x.EstimatedChargeRemaining).ToList();
                        
                        if (GlobalData.AccuUsage.ContainsKey(accus.Key))
                        {
                            GlobalData.AccuUsage[accus.Key].AddRange(accault);
                        }
                        else
                        {
                            GlobalData.AccuUsage.Add(accus.Key, accault);
                        }
                    }




                }
            }
            return true;
        }

        /// <summary>
        /// With a Name set, only that battery's history is tested, and a name not yet in the
        /// history returns null. With an empty Name, batteries are tested in the dictionary's
        /// enumeration order and the first with a positive level wins. The GetLimit key becomes
        /// CurrentLevel and its value becomes CurrentValue. The passed warnlimit is updated as well
        /// and stored alone in CurrWarnLimit.
        /// </summary>
        public WarnLimitsDto IsTicket(WarnLimitsDto warnlimit, double prozent)
        {
            List<double> accus = new List<double>();
            if (warnlimit.Name != "")
            {
                if (GlobalData.AccuUsage.ContainsKey(warnlimit.Name))
                {
                    accus = GlobalData.AccuUsage[warnlimit.Name];
                    var isTick = BayesForLimit.GetLimit(accus, prozent, WarnLimitsEnum.AccuLimit, warnlimit.WarnlimitList.Select(x => x.Value).ToList());
                    if (isTick.Key > 0)
                    {
                        warnlimit.CurrentValue = isTick.Value;
                        CurrWarnLimit = new List<WarnLimitsDto> { warnlimit };
                        return new WarnLimitsDto
                        {
                            WarnlimitList = warnlimit.WarnlimitList, CurrentLevel = (int)isTick.Key,
                            CurrentValue = warnlimit.CurrentValue, DeviceId = warnlimit.DeviceId,
                            Id = warnlimit.Id, IsActive = warnlimit.IsActive, Type = warnlimit.Type,
                        };
                    }
                    return null;
                }
                return null;
            }
            else
            {
                foreach (var acc in GlobalData.AccuUsage)
                {
                    var isTick = BayesForLimit.GetLimit(acc.Value, prozent, WarnLimitsEnum.AccuLimit, warnlimit.WarnlimitList.Select(x => x.Value).ToList());
                    if (isTick.Key > 0)
                    {
                        warnlimit.CurrentValue = isTick.Value;
                        CurrWarnLimit = new List<WarnLimitsDto> { warnlimit };

                        // The input's Name is overwritten with the matching battery. The returned
                        // DTO copies neither Name nor Type, whereas the named branch copies Type.
                        warnlimit.Name = acc.Key;
                        return new WarnLimitsDto
                        {
                            WarnlimitList = warnlimit.WarnlimitList,
                            CurrentLevel = (int)isTick.Key,
                            CurrentValue = warnlimit.CurrentValue,
                            DeviceId = warnlimit.DeviceId,
                            Id = warnlimit.Id,
                            IsActive = warnlimit.IsActive
                        };
                    }
                }
                // Null when no battery history reaches a positive level, including when the
                // history is empty.
                return null;
            }
        }
    }
}
