/*
 * Collects battery charge readings while a battery is neither charging nor full, and checks that
 * history against warning thresholds. ChangeLimitLevel appends each such battery's remaining
 * charge to the shared GlobalData.AccuUsage history, keyed by battery name. IsTicket later passes
 * that history, a percentage and the threshold values to BayesForLimit.GetLimit, and a positive
 * level from it yields a new warning DTO.
 */
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;
using welreTix.netcore.Data;
using welreTix.netcore.Data.RemoteObjects;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;

namespace welreTix.netcore.DeviceInfo.Limits;

public class AccuWarnLimit : ILimit
{
    public bool IsActivState { get; set; }

    /// <summary>
    /// Readings from batteries whose status is in this set are left out of the usage history.
    /// </summary>
    private BatteryStatusEnum[] _rightStates = new BatteryStatusEnum[] { BatteryStatusEnum.Charging, BatteryStatusEnum.FullyCharged, BatteryStatusEnum.PartiallyCharged, BatteryStatusEnum.FullyCharged, BatteryStatusEnum.Charging_and_High };

    public List<WarnLimitsDto> CurrWarnLimit { get; set; } = new List<WarnLimitsDto>();

    public bool ChangeLimitLevel()
    {
        List<AccuInfo> batteryStatuses = AccuInfoHelper.GetAccumulators();
        // A null or empty result adds nothing, and the method still reports success because every
        // path returns true.
        if (batteryStatuses != null && batteryStatuses.Count > 0)
        {
            batteryStatuses = batteryStatuses.Where(x => !_rightStates.Contains(x.BatteryStatus)).ToList();

            if (batteryStatuses.Count > 0)
            {
                var grp = batteryStatuses.GroupBy(x => x.Name);

                foreach (var item in grp)
                {
                    var list = item.Select(x => (double)x.EstimatedChargeRemaining).ToList();

                    // History only grows here: a known battery gets its values appended, and a new
                    // battery gets this list as its entry.
                    if (GlobalData.AccuUsage.ContainsKey(item.Key))
                    {
                        GlobalData.AccuUsage[item.Key].AddRange(list);
                    }
                    else
                    {
                        GlobalData.AccuUsage.Add(item.Key, list);
                    }
                }
            }
        }

        return true;
    }

    public bool UseReverseValueOrder { get; set; } = true;

    public WarnLimitsDto IsTicket(WarnLimitsDto warnlimit, double prozent)
    {
        List<double> accuList = new List<double>();
        // A named limit is judged only against that battery's history. An unnamed one falls
        // through to the loop below, which tries every battery.
        if (warnlimit.Name != "")
        {
            if (GlobalData.AccuUsage.ContainsKey(warnlimit.Name))
            {
                accuList = GlobalData.AccuUsage[warnlimit.Name];
                var value = BayesForLimit.GetLimit(accuList, prozent, WarnLimitsEnum.AccuLimit, warnlimit.WarnlimitList.Select(x => x.Value).ToList());
                // A key above zero is the reached warning level. Zero or less means no ticket, so
                // null is returned.
                if (value.Key > 0)
                {
                    // The passed-in limit is updated in place and kept as the only current limit,
                    // while the caller receives a fresh DTO carrying the level.
                    warnlimit.CurrentValue = value.Value;
                    CurrWarnLimit = new List<WarnLimitsDto>() { warnlimit };
                    return new WarnLimitsDto
                    {
                        WarnlimitList = warnlimit.WarnlimitList,
                        CurrentLevel = (int)value.Key,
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

        // Batteries are tried in dictionary order, and the first that reaches a level wins. Its
        // name is written onto the passed-in limit, not onto the returned DTO.
        foreach (var item in GlobalData.AccuUsage)
        {
            var value = BayesForLimit.GetLimit(item.Value, prozent, WarnLimitsEnum.AccuLimit, warnlimit.WarnlimitList.Select(x => x.Value).ToList());

            if (value.Key > 0)
            {
                warnlimit.CurrentValue = value.Value;
                CurrWarnLimit = new List<WarnLimitsDto>() { warnlimit };
                warnlimit.Name = item.Key;

                return new WarnLimitsDto
                {
                    WarnlimitList = warnlimit.WarnlimitList,
                    CurrentLevel = (int)value.Key,
                    CurrentValue = warnlimit.CurrentValue,
                    DeviceId = warnlimit.DeviceId,
                    Type = warnlimit.Type,
                    Id = warnlimit.Id,
                    IsActive = warnlimit.IsActive,
                };
            }
        }

        return null;
    }
}
