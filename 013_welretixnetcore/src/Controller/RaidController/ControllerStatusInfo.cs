/*
 * Plain data holders for one logical drive's status and one physical drive's details, which
 * StorCliRaidController fills from parsed storcli text and stores as JSON in the string fields of
 * DeviceRaidControllerDto. Only some properties are ever assigned by that parser, so the rest keep
 * their default values when serialized. ControllerStatusInfo also makes a JSON round trip in
 * MonitorRaidController, which reads its Status back to decide whether a drive is healthy.
 */
using welreTix.netcore;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Management;
using System.Xml.Serialization;
using welreTix.netcore.Data;
using welreTix.netcore.WebAPI;

namespace welreTix.netcore.Controller.RaidController {
    /// <summary>
    /// Describes the first virtual-drive row found in storcli output, not the controller itself;
    /// ParseControllerStatus sets only Status, RaidLevel and LogicalDeviceName, and every other
    /// property stays null.
    /// </summary>
    public class ControllerStatusInfo {
        public int LogicalDeviceNumber { get; set; }
        public string LogicalDeviceName { get; set; }
        public string BlockSize { get; set; }
        public string RaidLevel { get; set; }
        public string UniqueIdentifier { get; set; }
        /// <summary>
        /// Holds the storcli state token as printed (for example Optl); MonitorRaidController
        /// compares it case-insensitively against fixed state codes to pick a warning level.
        /// </summary>
        public string Status { get; set; }
        public string AdditionalDetails { get; set; }
        public string Size { get; set; }
        public string ParitySpace { get; set; }
        public string StripeUnitSize { get; set; }
        public string InterfaceType { get; set; }
        public string DeviceType { get; set; }
        public string ReadCacheSetting { get; set; }
        public string ReadCacheStatus { get; set; }
        public string WriteCacheSetting { get; set; }
        public string WriteCacheStatus { get; set; }
        public string Partitioned { get; set; }
        public string ProtectedByHotSpare { get; set; }
        public string Bootable { get; set; }
        public string FailedStripes { get; set; }
        public string PowerSettings { get; set; }
    }
    /// <summary>
    /// One row of the storcli physical-drive table; ParseControllerDevices assigns DeviceNumber,
    /// State, TotalSize and Model, leaving the other strings null and all error counters at 0.
    /// </summary>
    public class PhysicalDeviceInfo {
        public int DeviceNumber { get; set; }
        public string State { get; set; }
        public string BlockSize { get; set; }
        public string Supported { get; set; }
        public string ProgrammedMaxSpeed { get; set; }
        public string TransferSpeed { get; set; }
        public string ReportedChannelDevice { get; set; }
        public string ReportedLocation { get; set; }
        public string ReportedESD { get; set; }
        public string Vendor { get; set; }
        public string Model { get; set; }
        public string Firmware { get; set; }
        public string SerialNumber { get; set; }
        public string ReservedSize { get; set; }
        public string UsedSize { get; set; }
        public string UnusedSize { get; set; }
        public string TotalSize { get; set; }
        public string WriteCache { get; set; }
        public string FRU { get; set; }
        public string SMART { get; set; }
        public string SMARTWarnings { get; set; }
        public string PowerState { get; set; }
        public string SupportedPowerStates { get; set; }
        public string SSD { get; set; }
        public string Temperature { get; set; }
        public string NCQStatus { get; set; }
        /// <summary>
        /// The int counters cannot be null, so a value of 0 looks the same whether no errors
        /// occurred or the count was never read.
        /// </summary>
        public int HardwareErrorCount { get; set; }
        public int MediumErrorCount { get; set; }
        public int ParityErrorCount { get; set; }
        public int LinkFailureCount { get; set; }
        public int AbortedCommandCount { get; set; }
        public int SMARTWarningCount { get; set; }
    }
}
