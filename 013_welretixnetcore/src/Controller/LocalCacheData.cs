/*
 * Gathers locally cached device data in one object: device info, screens, event logs, users,
 * adapters, USB devices, Windows update and feature data, hash strings for several zip packages,
 * and an optional RustDesk process id. Only InstalledUpdateWaitingOnRestart is marked JsonIgnore,
 * so Newtonsoft.Json serialization skips it but writes InstalledUpdateWaitingOnRestartData.
 */
using welreTix.netcore.Data;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace welreTix.netcore.Controller
{
    public class LocalCacheData
    {
        public ChocoDeviceInfoDto ChocoDeviceInfoLocal { get; set; } 
        public List<NewDeviceScreenDto> ScreenDataListLocal { get; set; }
        public List<EventLogDataDto> EventLogDatasLocal { get; set; }
        public DeviceUpdateStatusDto DeviceUpdateStatusLocal { get; set; }
        public List<UserNameDto> LocalUsersCache { get; set; }
        public List<AdapterDto> LocalAdaptersCache { get; set; }
        public List<USBDeviceInfo> LocalUsbDeviceInfo { get; set; }

        public DeviceWindowsOptionalAppFeaturesDto LocalWindowsOptionalAppFeatures { get; set; }
        public DeviceWindowsUpdateInfo LocalWindowsUpdateInfo { get; set; }
        public DeviceWindowsOptionalFeaturesDto LocalWindowsOptionalFeaturesDto { get; set; }
        public string ZeroTouchDeploymentZipHash { get; set; }
        public string ZeroTouchDeploymentEfiZipHash { get; set; }
        public string ZeroTouchDeploymentFilesZipHash { get; set; }
        public string IsoCreatorZipHash { get; set; }
        public string GatewayFilesZipHash { get; set; }
        public string AgentZipHash { get; set; }
        public string RustDeskZipHash { get; set; }
        /// <summary>
        /// Nullable, so null means no process id is recorded.
        /// </summary>
        public int? RustDeskProcessId { get; set; }

        [JsonIgnore]
        public WUApiLib.UpdateCollection InstalledUpdateWaitingOnRestart { get; set; } //We need to repeat the install command after restart 

        /// <summary>
        /// Starts as an empty list, unlike the other list properties, which start as null.
        /// </summary>
        public List<WindowsUpdateData> InstalledUpdateWaitingOnRestartData { get; set; } = new();  //We need to repeat the install command after restart 

    }
}
