/*
 * Battery status values from Unknown (0) to NotPresent (13); numbering follows declaration order,
 * so inserting a member shifts every later value.
 */
namespace welreTix.netcore.Data
{
    public enum BatteryStatusInfo
    {
        Unknown,
        Other,
        NotCharging,
        Discharging,
        ChargingAndCritical,
        ChargingAndLow,
        Charging_and_High,
        PartiallyCharged,
        FullyCharged,
        Low,
        Critical,
        Charging,
        Undefined,
        NotPresent
    }

}
