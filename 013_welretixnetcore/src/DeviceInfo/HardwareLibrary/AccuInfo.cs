/*
 * Holds one battery's reported values and turns raw readings into the library's enums: sysfs-style
 * status text, connection text and numeric status codes. Each converter is a standalone static
 * mapping. TransformState combines a state string with a level string. It first picks a base value
 * from the level, then lets the state override it, and SwitchCharging turns that level into its
 * charging variant.
 */
using welreTix.netcore.Enum;
using welreTix.netcore.Data;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary;

public class AccuInfo
{
    public AccuInfo()
    {
    }

    public string DeviceId { get; set; }
    public string Status { get; set; }
    public string Name { get; set; }

    public BatteryStatusEnum BatteryStatus { get; set; }

    /// <summary>Number of minutes of battery runtime remaining on the Battery.</summary>
    public uint EstimatedRunTime { get; set; }

    public bool IsPortable { get; set; }

    /// <summary>Percentage of battery charge remaining on the Battery.</summary>
    public int EstimatedChargeRemaining { get; set; }

    internal static BatteryStatusInfo GetCharged(string v)
    {
        // A null value throws here. The match ignores case and the sysfs file's line break. Any
        // other text maps to Unknown.
        return v.Trim().ToLower() switch
               {
                       "charging"    => BatteryStatusInfo.Charging,
                       "discharging" => BatteryStatusInfo.Discharging,
                       "full"        => BatteryStatusInfo.FullyCharged,
                       _ => BatteryStatusInfo.Unknown
               };
    }

    /// <summary>
    /// Null or empty gives Unknown, the exact text "0" gives On, and any other text, such as "1" or
    /// " 0", gives Off.
    /// </summary>
    internal static EnergySaverMode GetOnline(string v)
    {
        if (string.IsNullOrEmpty(v))
            return EnergySaverMode.Unknown;
        if (v == "0")
            return EnergySaverMode.On;
        return EnergySaverMode.Off;
    }

    /// <summary>
    /// The checks run in this order and all but the wireless check are case-sensitive. A value
    /// containing both "Bat" and "USB" maps to Battery, and "usb" alone falls through to Unknown.
    /// </summary>
    internal static BatteryPowerConnection GetConnectionType(string v)
    {
        if (v == null)
            return BatteryPowerConnection.Unknown;
        if (v.Contains("Bat"))
            return BatteryPowerConnection.Battery;
        else if (v.Contains("USB"))
            return BatteryPowerConnection.Usb;
        else if (v.Contains("Mains") || v.Contains("AC"))
            return BatteryPowerConnection.AC;
        else if (v.ToLower().Contains("wireless"))
            return BatteryPowerConnection.Wireless;
        return BatteryPowerConnection.Unknown;
    }

    /// <summary>
    /// Codes 1 to 11 map one to one; 0, negatives and anything above 11 give Unknown.
    /// </summary>
    internal static BatteryStatusInfo ConvertBatteryStatusToBatteryStatusInfoEnum(int batteryStatus)
    {
        return batteryStatus switch
               {
                       1  => BatteryStatusInfo.Discharging,
                       2  => BatteryStatusInfo.NotCharging,
                       3  => BatteryStatusInfo.FullyCharged,
                       4  => BatteryStatusInfo.Low,
                       5  => BatteryStatusInfo.Critical,
                       6  => BatteryStatusInfo.Charging,
                       7  => BatteryStatusInfo.Charging_and_High,
                       8  => BatteryStatusInfo.ChargingAndLow,
                       9  => BatteryStatusInfo.ChargingAndCritical,
                       10 => BatteryStatusInfo.Undefined,
                       11 => BatteryStatusInfo.PartiallyCharged,
                       _  => BatteryStatusInfo.Unknown
               };
    }

    internal static BatteryStatusEnum TransformState(string getState, string level)
    {
        // Undefined marks a level that matched none of the cases below; the state switch uses it
        // to tell an unmatched level from a known one.
        var state = BatteryStatusEnum.Undefined;

    switch (level)
    {
            case "Unknown":
                state = BatteryStatusEnum.Unknown;
                break;
    case "Critical":
        state = BatteryStatusEnum.Critical;
        break;
    case "Low":
        state = BatteryStatusEnum.Low;
        break;
    case "Normal":
        state = BatteryStatusEnum.PartiallyCharged;
        break;
    // High has no plain member, so it is held as Other. The final return turns it into
    // PartiallyCharged, and SwitchCharging turns it into Charging_and_High.
    case "High":
        state = BatteryStatusEnum.Other;
        break;
    case "Full":
        state = BatteryStatusEnum.FullyCharged;
        break;
}

    switch (getState)
            {
                    // An Unknown state overrides any known level. When the level was unmatched or
                    // Unknown, the code falls through and returns Undefined or Unknown as it
                    // stands.
                    case "Unknown":
                        if (state != BatteryStatusEnum.Undefined && state != BatteryStatusEnum.Unknown)
                          return BatteryStatusEnum.Unknown;
                        break;
    case "Full":
      return BatteryStatusEnum.FullyCharged;
    // For example, state "Charging" with level "Low" gives ChargingAndLow, while with level
    // "Normal" it stays PartiallyCharged.
    case "Charging":
      return SwitchCharging(state);
  }
            return state != BatteryStatusEnum.Other ? state : BatteryStatusEnum.PartiallyCharged;
        }
        /// <summary>
        /// Only Critical, Low and Other have charging variants; any other value, Undefined
        /// included, comes back unchanged.
        /// </summary>
        internal static BatteryStatusEnum SwitchCharging(BatteryStatusEnum batteryStatusEnum)
        {
            switch (batteryStatusEnum)
            {
                case BatteryStatusEnum.Critical:
                    return BatteryStatusEnum.ChargingAndCritical;
                case BatteryStatusEnum.Low:
                    return BatteryStatusEnum.ChargingAndLow;
                case BatteryStatusEnum.Other:
                    return BatteryStatusEnum.Charging_and_High;
                default:
                    return batteryStatusEnum;
            }
        }
    }
