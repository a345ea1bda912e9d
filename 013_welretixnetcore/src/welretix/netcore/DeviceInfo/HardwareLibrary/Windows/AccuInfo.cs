/*
 * Gathers battery data through WMI on Windows and through sysfs files on Linux. GetBatteryInfo
 * queries Win32_Battery and returns one battery's data as JSON. GetAccumulators first lists
 * CIM_PortableBattery entries, then adds Win32_Battery entries whose DeviceID is not yet listed;
 * on Linux it delegates to GetLinuxBatts. On Linux, GetInfo keeps a directory only if its files
 * describe a present battery with a numeric capacity. TransformState and SwitchCharging then turn
 * the status and capacity_level text into BatteryStatusEnum.
 */
using welreTix.netcore;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;
using System.Management;
using welreTix.netcore.Enum;
using Newtonsoft.Json;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows
{

    public class AccuInfoHelper
    {
        /// <summary>
        /// ID der batterie
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Status der Batterie
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Name der Batterie
        /// </summary>
        public string Name { get; set; }


        /// <summary>
        /// Battery estimated time remaining
        /// </summary>
        public uint EstimatedRunTime { get; set; }

        /// <summary>
        /// Indicates whether the battery is portable.
        /// </summary>
        public bool IsPortable { get; set; }

        /// <summary>
        /// Estimated remaining charge in percent.
        /// </summary>
        public int EstimatedChargeRemaining { set; get; }

        public BatteryStatusEnum BatteryStatus { set; get; }

        /// <summary>
        /// The result is overwritten in each pass, so with several batteries only the last one's
        /// JSON is returned. With no battery, or when a query or cast throws, the result is the
        /// empty string or the JSON written so far. In the error case the exception is only written
        /// to the console.
        /// </summary>
        public static string GetBatteryInfo()
        {
            var result = string.Empty;

            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Battery");
                using var collection = searcher.Get();
                foreach (ManagementObject queryObj in collection)
                {
                    var batteryInfo = new BatteryInfo();
                    GlobalData.logger.Info("New BatteryInfo: ");
                    // The values are unboxed straight to ushort, so a null or differently typed
                    // property throws and lands in the catch below.
                    batteryInfo.BatteryLevel = (ushort)queryObj["EstimatedChargeRemaining"];
                    GlobalData.logger.Info($"BatteryLevel > {batteryInfo.BatteryLevel}");
                    batteryInfo.BatteryStatusInfo = ConvertBatteryStatusToBatteryStatusInfoEnum((ushort)queryObj["BatteryStatus"]);
                    GlobalData.logger.Info($"BatteryStatusInfo > {batteryInfo.BatteryStatusInfo}");
                    // Win32_Battery gives no power-connection or energy-saver data here, so both
                    // are fixed to Unknown.
                    batteryInfo.BatteryPowerConnection = BatteryPowerConnection.Unknown;
                    batteryInfo.EnergySaverMode = EnergySaverMode.Unknown;

                    result = JsonConvert.SerializeObject(batteryInfo);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// Maps the numeric BatteryStatus codes 1 to 11 one-to-one onto BatteryStatusInfo; for
        /// example 2 gives NotCharging and 6 gives Charging. Any other number, including 0, gives
        /// Unknown.
        /// </summary>
        private static BatteryStatusInfo ConvertBatteryStatusToBatteryStatusInfoEnum(int batteryStatus)
        {
            switch (batteryStatus)
            {
                case 1:
                    return BatteryStatusInfo.Discharging;
                case 2:
                    return BatteryStatusInfo.NotCharging;
                case 3:
                    return BatteryStatusInfo.FullyCharged;
                case 4:
                    return BatteryStatusInfo.Low;
                case 5:
                    return BatteryStatusInfo.Critical;
                case 6:
                    return BatteryStatusInfo.Charging;
                case 7:
                    return BatteryStatusInfo.Charging_and_High;
                case 8:
                    return BatteryStatusInfo.ChargingAndLow;
                case 9:
                    return BatteryStatusInfo.ChargingAndCritical;
                case 10:
                    return BatteryStatusInfo.Undefined;
                case 11:
                    return BatteryStatusInfo.PartiallyCharged;
                default:
                    return BatteryStatusInfo.Unknown;
            }
        }

        /// <summary>
        /// The Linux check runs before any WMI call, so the empty list created above is not used on
        /// that path. On Windows any exception returns null, which also discards batteries already
        /// collected, so callers must handle null as well as an empty list.
        /// </summary>
        public static List<AccuInfo> GetAccumulators()
        {
            var accuinfos = new List<AccuInfo>();
            if (GlobalData.CurrentOS == OSType.Linux)
            {
                return GetLinuxBatts();
            }


            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT * FROM CIM_PortableBattery");
                using var collection = searcher.Get();
                foreach (ManagementObject queryObj in collection)
                {
                    var accuInfo = new AccuInfo();
                    accuInfo.DeviceId = (String)queryObj["DeviceID"];
                    accuInfo.Status = (string)queryObj["Status"];
                    accuInfo.Name = (string)queryObj["Name"];
                    accuInfo.BatteryStatus = (BatteryStatusEnum)queryObj["BatteryStatus"];
                    accuInfo.EstimatedRunTime = (uint)queryObj["EstimatedRunTime"];
                    accuInfo.EstimatedChargeRemaining = (ushort)queryObj["EstimatedChargeRemaining"];
                    // Only CIM_PortableBattery entries are flagged portable; batteries found only
                    // through Win32_Battery keep IsPortable false.
                    accuInfo.IsPortable = true;
                    accuinfos.Add(accuInfo);
                }

                // DeviceIDs already returned from CIM_PortableBattery are skipped, so
                // each battery is listed once.
                using var searcherwin32Battery =
                    new ManagementObjectSearcher(
                        "SELECT * FROM Win32_Battery");
                using var collectionSearcherwin32Battery = searcherwin32Battery.Get();
                foreach (ManagementObject queryObj in collectionSearcherwin32Battery)
                {
                    var accuInfo = new AccuInfo();
                    accuInfo.DeviceId = (String)queryObj["DeviceID"];
                    if (accuinfos.Exists(a => a.DeviceId == accuInfo.DeviceId))
                        continue;
                    accuInfo.Status = (string)queryObj["Status"];
                    accuInfo.Name = (string)queryObj["Name"];
                    accuInfo.BatteryStatus = (BatteryStatusEnum)queryObj["BatteryStatus"];
                    accuInfo.EstimatedRunTime = (uint)queryObj["EstimatedRunTime"];
                    accuInfo.EstimatedChargeRemaining = (ushort)queryObj["EstimatedChargeRemaining"];
                    accuinfos.Add(accuInfo);
                }

                return accuinfos;
            }
            catch (Exception ex)
            {
                GlobalData.logger.Error("GetAccumulators " + "ERROR: " + ex);
                return null;
            }
        }

        /// <summary>
        /// Each path returned for the sysfs battery prefix goes through GetInfo, and rejected ones
        /// (null) are dropped. The result is therefore an empty list, never null, when no usable
        /// battery is found.
        /// </summary>
        private static List<AccuInfo> GetLinuxBatts()
        {
            var list = new List<AccuInfo>();
            var res = LinuxUtils.GetDirectory("/sys/class/power_supply/BAT");
            foreach (var thing in res)
            {
                var info = GetInfo(thing);

                if (info != null)
                    list.Add(info);
            }
            return list;
        }
        /// <summary>
        /// Reads the battery's sysfs attribute files. A battery is accepted only if present is
        /// neither "0" nor "Absent", status is non-empty, and capacity parses as an int. An
        /// unreadable present file therefore does not reject it. If the serial number is empty, the
        /// DeviceId falls back to the last path segment; for example "/sys/class/power_supply/BAT0"
        /// gives "BAT0".
        /// </summary>
        private static AccuInfo GetInfo(string dir)
        {
            var tmp_cap = LinuxUtils.GetFile(dir + "/capacity");
            var tmp_state = LinuxUtils.GetFile(dir + "/status");
            var level = LinuxUtils.GetFile(dir + "/capacity_level");
            var present = LinuxUtils.GetFile(dir + "/present");
            var name = LinuxUtils.GetFile(dir + "/name");
            var serial = LinuxUtils.GetFile(dir + "/serial_number");

            if (present != "0" && present != "Absent" && !string.IsNullOrEmpty(tmp_state) && !string.IsNullOrEmpty(tmp_cap) && int.TryParse(tmp_cap, out var res5))
            {
                return new AccuInfo
                {
                    BatteryStatus = TransformState(tmp_state, level),
                    Status = tmp_state,
                    EstimatedChargeRemaining = res5,
                    DeviceId = !string.IsNullOrEmpty(serial) ? serial : dir.Split("/").LastOrDefault(),
                    Name = name
                };
            }
            return null;
        }
        /// <summary>
        /// The capacity level sets a base state, then the status text may override it. Examples:
        /// status "Charging" with level "Low" gives ChargingAndLow; "Discharging" with "High" gives
        /// Other, which the last line turns into PartiallyCharged; "Full" gives FullyCharged
        /// whatever the level. An unrecognised level leaves Undefined.
        /// </summary>
        private static BatteryStatusEnum TransformState(string getState, string level)
        {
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
                case "High":
                    // Other marks a "High" level only inside this method, so SwitchCharging can
                    // yield Charging_and_High. It is never returned as such.
                    state = BatteryStatusEnum.Other;
                    break;
                case "Full":
                    state = BatteryStatusEnum.FullyCharged;
                    break;
            }

            switch (getState)
            {
                case "Unknown":
                    // With status "Unknown", a recognised level other than "Unknown" is replaced
                    // by Unknown. Undefined and Unknown are left as they are.
                    if (BatteryStatusEnum.Undefined != state && BatteryStatusEnum.Unknown != state) return BatteryStatusEnum.Unknown;
                    break;
                case "Full":
                    return BatteryStatusEnum.FullyCharged;
                case "Charging":
                    return SwitchCharging(state);
            }

            return state != BatteryStatusEnum.Other ? state : BatteryStatusEnum.PartiallyCharged;
        }

        /// <summary>
        /// Only Critical, Low and Other have charging variants; every other state, such as
        /// PartiallyCharged or FullyCharged, is returned unchanged.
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
}
