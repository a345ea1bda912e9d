/*
 * Reads battery data from the Linux sysfs power_supply tree. GetBatteryInfo reads only the first
 * entry under /sys/class/power_supply/, fills a BatteryInfo from its type, online, capacity and
 * status files, and returns it as JSON, or null when the folder has no entries. GetAccumulators
 * instead walks the BAT directories, turns each one into an AccuInfo through GetInfo, and uses
 * TransformState and SwitchCharging to map the status and capacity_level texts to one
 * BatteryStatusEnum.
 */
using welreTix.netcore.Data;
using welreTix.netcore.Enum;
using Newtonsoft.Json;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;

public class AccuInfoHelper
{
    public static string? GetBatteryInfo()
    {
        // Directory.GetDirectories does not fix an order, so which supply counts as first depends
        // on what the call returns.
        string[] directories = Directory.GetDirectories("/sys/class/power_supply/");
        if (directories.Length!=0)
        {
            string? path = directories.FirstOrDefault();
            if (!string.IsNullOrEmpty(path))
            {
                BatteryInfo batteryInfo = new BatteryInfo();
            
                batteryInfo.BatteryPowerConnection = AccuInfo.GetConnectionType(File.ReadAllText($"{path}/type"));
                if (File.Exists($"{path}/online"))
                {
                    batteryInfo.EnergySaverMode = AccuInfo.GetOnline(File.ReadAllText($"{path}/online"));
                }
                // int.TryParse accepts surrounding whitespace such as a trailing newline, so
                // "57\n" yields 57; an unparsable value leaves BatteryLevel at its default.
                if (File.Exists($"{path}/capacity") &&
                    int.TryParse(File.ReadAllText($"{path}/capacity"), out int level))
                {
                    batteryInfo.BatteryLevel = level;
                }
                if (File.Exists($"{path}//status"))
                {
                    batteryInfo.BatteryStatusInfo =
                        AccuInfo.GetCharged(File.ReadAllText($"{path}//status"));
                }
                    
                return JsonConvert.SerializeObject(batteryInfo);
            }
        }
        return null;
    }

    public static List<AccuInfo> GetAccumulators()
    {
        return GetLinuxBatts();
    }

    private static List<AccuInfo> GetLinuxBatts()
    {
        List<AccuInfo> accounts = new List<AccuInfo>();

        foreach (var directory in LinuxUtils.GetDirectory("/sys/class/power_supply/BAT"))
        {
            // GetInfo returns null for rejected directories, which are left out, so the list may
            // be empty.
            AccuInfo? information = GetInfo(directory);
            if (information != null)
            {
                accounts.Add(information);
            }
        }

        return accounts;
    }

    /// <summary>
    /// Builds an AccuInfo only when present is neither "0" nor "Absent", status is non-empty and
    /// capacity parses as an integer; otherwise returns null. Without a serial number, DeviceId
    /// falls back to the last path segment, e.g. /sys/class/power_supply/BAT0 gives BAT0.
    /// </summary>
    private static AccuInfo? GetInfo(string dir)
    {
        string capacity = LinuxUtils.GetFile($"{dir}/capacity");
        string status = LinuxUtils.GetFile($"{dir}/status");
        string capacityLvl = LinuxUtils.GetFile($"{dir}/capacity_level");
        string present = LinuxUtils.GetFile($"{dir}/present");
        string name = LinuxUtils.GetFile($"{dir}/name");
        string deviceId = LinuxUtils.GetFile($"{dir}/serial_number");

        if (present != "0" && present != "Absent" && !string.IsNullOrEmpty(status) &&
            !string.IsNullOrEmpty(capacity) &&
            int.TryParse(capacity, out int level))
        {
            return new AccuInfo()
            {
                BatteryStatus = TransformState(status, capacityLvl),
                Status = status,
                EstimatedChargeRemaining = level,
                DeviceId = !string.IsNullOrEmpty(deviceId) ? deviceId : dir.Split("/").LastOrDefault(),
                Name = name
            };
        }
        return null;
    }

    /// <summary>
    /// Maps capacity_level first, then lets status override it. Full always gives FullyCharged, and
    /// Charging passes the level result to SwitchCharging. Unknown gives Unknown unless the level
    /// was unrecognised, which leaves Undefined. Any other status keeps the level result, except
    /// that High (held as Other) becomes PartiallyCharged, e.g. Discharging with High gives
    /// PartiallyCharged.
    /// </summary>
    private static BatteryStatusEnum TransformState(string getState, string level)
    {
        var result = BatteryStatusEnum.Undefined;

        switch (level)
        {
            case "Unknown":
                result = BatteryStatusEnum.Unknown;
                break;
            case "Critical":
                result = BatteryStatusEnum.Critical;
                break;

            case "Low":
                result = BatteryStatusEnum.Low;
                break;

            case "Normal":
                result = BatteryStatusEnum.PartiallyCharged;
                break;

            // High has no enum value of its own; Other marks it so SwitchCharging can tell it
            // apart, and the end of the method turns it into PartiallyCharged.
            case "High":
                result = BatteryStatusEnum.Other;
                break;

            case "Full":
                result = BatteryStatusEnum.FullyCharged;
                break;
        }

        switch (getState)
        {
            case "Unknown":
                if (BatteryStatusEnum.Undefined != result && BatteryStatusEnum.Unknown != result)
                {
                    return BatteryStatusEnum.Unknown;
                }

                break;

            case "Full":
                return BatteryStatusEnum.FullyCharged;

            case "Charging":
                return SwitchCharging(result);
        }

        if (result == BatteryStatusEnum.Other) return BatteryStatusEnum.PartiallyCharged;
        return result;
    }


    /// <summary>
    /// Adds the charging state to Critical, Low and High, e.g. Charging with capacity_level Low
    /// gives ChargingAndLow; every other value passes through unchanged.
    /// </summary>
    private static BatteryStatusEnum SwitchCharging(BatteryStatusEnum batteryStatusEnum)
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
