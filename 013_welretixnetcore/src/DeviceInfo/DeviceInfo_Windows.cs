using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using welreTix.netcore.Controller;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;
using welreTix.netcore.DeviceInfo.Limits;
using welreTix.netcore.DeviceInfo.Reports;
using welreTix.netcore.Enum;
using welreTix.netcore.Helper;
using welreTix.netcore.Interfaces;

namespace welreTix.netcore.DeviceInfo
{
    /// <summary>
    /// Device data of a Windows device, read through WMI, and the agent's ids in HKLM\Software\ServiceClient
    /// (the Windows twin of DeviceInfo_Linux).
    /// </summary>
    public class DeviceInfo_Windows : IDeviceInfo
    {
        private const string ServiceClientKey = @"Software\ServiceClient";

        private readonly ILogger<DeviceInfo_Windows> _logger;

        /// <summary>
        /// -1 means no tick has run yet; a repeated count is skipped.
        /// </summary>
        private long tickold = -1;
        private long reporttickold = -1;

        public List<IReportRespository> Report { get; set; } = new List<IReportRespository>();

        public WindowsEventsController EventController { get; }
        public WindowsUpdateController UpdateController { get; }
        public WindowsOptionalFeaturesController WindowsOptionalFeaturesController { get; }
        public WindowsAppsOptionalFeaturesController WindowsAppsOptionalFeaturesController { get; }

        public DeviceInfo_Windows(ILogger<DeviceInfo_Windows> logger)
        {
            _logger = logger;
            EventController = new WindowsEventsController(_logger);
            UpdateController = new WindowsUpdateController(_logger);
            WindowsOptionalFeaturesController = new WindowsOptionalFeaturesController(_logger);
            WindowsAppsOptionalFeaturesController = new WindowsAppsOptionalFeaturesController(_logger);
        }

        #region device data

        public NewDeviceDto GetDeviceInfo()
        {
            GlobalData.DeviceArchitecture = GetArchitecture();

            NewDeviceDto retVal = new NewDeviceDto();
            retVal.Name = Environment.MachineName;
            retVal.OperatingSystem = GetOs();
            retVal.OsVersion = GetOsVersion();
            retVal.Architecture = GlobalData.DeviceArchitecture;
            retVal.HardDiskSerial = GetHardDriveInfo();
            retVal.DeviceSerialId = ReadWmiValue("SELECT UUID FROM Win32_ComputerSystemProduct", "UUID");
            retVal.SerialNumber = GetSerialNumber();
            retVal.MotherboardSerial = GetMotherBoardSerialNumber();
            retVal.CpuSerial = GetCPUSerialNumber();
            retVal.CpuType = ReadWmiValue("SELECT Name FROM Win32_Processor", "Name");
            retVal.Manufacturer = ReadWmiValue("SELECT Manufacturer FROM Win32_ComputerSystem", "Manufacturer");
            retVal.Model = ReadWmiValue("SELECT Model FROM Win32_ComputerSystem", "Model");
            retVal.PhysicalRamSize = GetRamSize();
            retVal.AgentOsType = AgentOsType.Windows;
            retVal.DeviceAgentMode = GetCurrentInstalledMsiMode();

            try
            {
                retVal.GALRINORClientPackageVersions = GetCurrentInstalledMsiVersion();
                retVal.NodeId = SecurityController.GenerateDeviceIDHardwareHash(retVal.CpuSerial, retVal.MotherboardSerial, retVal.HardDiskSerial, retVal.DeviceSerialId);
                retVal.NewAuthHash = retVal.NodeId;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetDeviceInfo: " + ex.Message);
            }

            return retVal;
        }

        public static string GetMotherBoardSerialNumber()
        {
            return SecurityController.GetMotherBoardSerialNumber();
        }

        public static string GetCPUSerialNumber()
        {
            return SecurityController.GetCPUSerialNumber();
        }

        /// <summary>
        /// Serial number of the device (Win32_BIOS); empty when it cannot be read.
        /// </summary>
        public static string GetSerialNumber()
        {
            return ReadWmiValue("SELECT SerialNumber FROM Win32_BIOS", "SerialNumber");
        }

        public string GetOs()
        {
            var caption = ReadWmiValue("SELECT Caption FROM Win32_OperatingSystem", "Caption");
            return string.IsNullOrEmpty(caption) ? RuntimeInformation.OSDescription : caption;
        }

        public string GetOsVersion()
        {
            var version = ReadWmiValue("SELECT Version FROM Win32_OperatingSystem", "Version");
            return string.IsNullOrEmpty(version) ? Environment.OSVersion.Version.ToString() : version;
        }

        private static ArchitectureEnum GetArchitecture()
        {
            switch (RuntimeInformation.OSArchitecture)
            {
                case Architecture.X64:
                    return ArchitectureEnum.X64;
                case Architecture.Arm64:
                    return ArchitectureEnum.Arm64;
                case Architecture.Arm:
                    return ArchitectureEnum.Arm;
                default:
                    return ArchitectureEnum.X86;
            }
        }

        /// <summary>
        /// Serial numbers of the physical disks, joined with ';'.
        /// </summary>
        private string GetHardDriveInfo()
        {
            try
            {
                return string.Join(";", HardDiscHelper.GethardDiscs().Select(x => x.SerialNumber).Where(x => !string.IsNullOrEmpty(x)));
            }
            catch (Exception ex)
            {
                _logger.LogError("GetHardDriveInfo: " + ex.Message);
                return string.Empty;
            }
        }

        private static long GetRamSize()
        {
            return long.TryParse(ReadWmiValue("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem", "TotalPhysicalMemory"), out long size) ? size : 0;
        }

        private static string ReadWmiValue(string query, string property)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                    {
                        var value = item[property]?.ToString()?.Trim();
                        if (!string.IsNullOrEmpty(value))
                        {
                            return value;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Drives with their size and use, as the device update sends them.
        /// </summary>
        private static List<DriveInformationDeviceDto> GetDrives()
        {
            return DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Fixed).Select(x => new DriveInformationDeviceDto()
            {
                DeviceGuid = GlobalData.DeviceId,
                IsReady = x.IsReady,
                DriveLetter = x.Name,
                Name = x.IsReady ? x.VolumeLabel : x.Name,
                MemoryCapacity = x.IsReady ? x.TotalSize : null,
                MemoryUsed = x.IsReady ? x.TotalSize - x.TotalFreeSpace : null
            }).ToList();
        }

        public DeviceUpdateModel? UpdateInfo(DeviceDto dto, bool first = false)
        {
            DeviceUpdateModel? model = null;
            if (dto == null)
            {
                return model;
            }

            if (first)
            {
                // The first update carries the id and the drives only.
                model = new DeviceUpdateModel() { DeviceId = GlobalData.DeviceId, Driver = GetDrives() };
                GlobalData.CurrentDeviceData.DriveInformation = model.Driver;
                return model;
            }

            var deviceName = Environment.MachineName;
            if (dto.Name != deviceName)
            {
                model ??= new DeviceUpdateModel() { DeviceId = GlobalData.DeviceId };
                model.Name = deviceName;
                GlobalData.CurrentDeviceData.Name = deviceName;
            }

            var archInfo = GetArchitecture();
            if (archInfo != dto.Architecture)
            {
                model ??= new DeviceUpdateModel() { DeviceId = GlobalData.DeviceId };
                model.Architecture = archInfo;
                GlobalData.CurrentDeviceData.Architecture = archInfo;
            }

            // Zero means WMI could not be read, and it is never sent as a change.
            var memInfo = GetRamSize();
            if (memInfo != 0 && dto.PhysicalRamSize != memInfo)
            {
                model ??= new DeviceUpdateModel() { DeviceId = GlobalData.DeviceId };
                model.PhysicalMemory = memInfo;
                GlobalData.CurrentDeviceData.PhysicalRamSize = memInfo;
            }

            var drives = GetDrives();
            if (drives.Count > 0)
            {
                model ??= new DeviceUpdateModel() { DeviceId = GlobalData.DeviceId };
                model.Driver = drives;
                GlobalData.CurrentDeviceData.DriveInformation = drives;
            }

            var msiVersion = GetCurrentInstalledMsiVersion();
            if (dto.GALRINORClientPackageVersions != msiVersion)
            {
                model ??= new DeviceUpdateModel() { DeviceId = GlobalData.DeviceId };
                model.GALRINORClientPackageVersions = msiVersion;
                GlobalData.CurrentDeviceData.GALRINORClientPackageVersions = msiVersion;
            }

            return model;
        }

        /// <summary>
        /// The installed agent's version (MSIVersion in the ServiceClient key, else the agent's file version).
        /// </summary>
        public string GetCurrentInstalledMsiVersion()
        {
            try
            {
                using var key = Registry.LocalMachine.OpenSubKey(ServiceClientKey);
                var value = key?.GetValue("MSIVersion")?.ToString();
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
                var path = Environment.ProcessPath;
                var version = path != null ? FileVersionInfo.GetVersionInfo(path).FileVersion : null;
                return string.IsNullOrEmpty(version) ? "1.0.0" : version;
            }
            catch (Exception ex)
            {
                _logger.LogError("GetCurrentInstalledMsiVersion: " + ex.Message);
                return "1.0.0";
            }
        }

        /// <summary>
        /// The mode the agent was installed in (VersionX in the .DEFAULT user's ServiceClient key); FullControle when
        /// it cannot be read.
        /// </summary>
        public AgentMode GetCurrentInstalledMsiMode()
        {
            try
            {
                using var key = Registry.Users.OpenSubKey(@".DEFAULT\" + ServiceClientKey);
                if (int.TryParse(key?.GetValue("VersionX")?.ToString(), out int mode))
                {
                    return (AgentMode)mode;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("GetCurrentInstalledMsiMode: " + ex.Message);
            }
            return AgentMode.FullControle;
        }

        #endregion

        #region warn limits and reports

        public List<WarnLimitsDto> GetAvailableWarnlimits()
        {
            List<WarnLimitsDto> possibleWarnlimits = new List<WarnLimitsDto>();
            foreach (WarnLimitsEnum limit in new[] { WarnLimitsEnum.CpuWarnlimit, WarnLimitsEnum.RamWarnlimit, WarnLimitsEnum.TempWarnlimit, WarnLimitsEnum.FanSpeedLimit, WarnLimitsEnum.AccuLimit })
            {
                bool exists = false;
                try
                {
                    switch (limit)
                    {
                        case WarnLimitsEnum.CpuWarnlimit:
                        case WarnLimitsEnum.RamWarnlimit:
                            exists = true;
                            break;
                        case WarnLimitsEnum.TempWarnlimit:
                            exists = TempInfoHelper.GetCpuTemperatureMeasure().Count > 0;
                            break;
                        case WarnLimitsEnum.FanSpeedLimit:
                            exists = FanSpeedInfo.GetFansValues().Count > 0;
                            break;
                        case WarnLimitsEnum.AccuLimit:
                            exists = !string.IsNullOrEmpty(AccuInfoHelper.GetBatteryInfo());
                            break;
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError("GetAvailableWarnlimits " + limit + ": " + e.Message);
                }

                if (exists)
                {
                    possibleWarnlimits.Add(NewWarnLimit(limit, string.Empty, null, 0));
                }
            }

            // Fixed drives get one entry each, carrying their use and name.
            foreach (var drive in DriveInfo.GetDrives().Where(x => x.DriveType == DriveType.Fixed && x.IsReady))
            {
                double usage = (drive.TotalSize - drive.TotalFreeSpace) * 100d / drive.TotalSize;
                possibleWarnlimits.Add(NewWarnLimit(WarnLimitsEnum.HddWarnlimit, drive.Name, drive.Name, usage));
            }

            // Sent to the server without waiting; the list is returned whether or not that call succeeds.
            Task.Factory.StartNew(async () => await GlobalData.Connection.InsertAvailableWarnlimits(possibleWarnlimits));

            return possibleWarnlimits;
        }

        private static WarnLimitsDto NewWarnLimit(WarnLimitsEnum type, string name, string hddInfo, double value)
        {
            return new WarnLimitsDto()
            {
                CurrentLevel = 0,
                CurrentValue = value,
                DeviceId = GlobalData.DeviceId,
                IsActive = true,
                Timestamp = DateTimeOffset.Now.ToUnixTimeSeconds(),
                Type = type,
                WarnlimitList = new List<WarnLimit>(),
                Name = name,
                HddInfo = hddInfo
            };
        }

        public void InitializeReportService()
        {
            Report.Add(new LimitsReports());
            Report.Add(new ConnectivityControl());
            Report.Add(new ReportFactory(GlobalData.PATH_AGENT_HOME ?? ""));
        }

        public async Task<bool> ReportTick(int count)
        {
            if (count != reporttickold || count == -1)
            {
                reporttickold = count;
                try
                {
                    for (int i = 0; i < Report.Count; i++)
                    {
                        await Report[i].SendReports(count);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("ReportTick: " + ex);
                }
            }
            return true;
        }

        #endregion

        #region ticks and heartbeat

        /// <summary>
        /// Runs once per distinct count; -1 always runs and forces the scheduled device updates.
        /// </summary>
        public async Task<bool> Tick(int count)
        {
            if (count != tickold || count == -1)
            {
                tickold = count;
                try
                {
                    if (GlobalData.UpdateDeviceInfo)
                    {
                        GlobalData.UpdateDeviceInfo = false;
                        var dto = UpdateInfo(GlobalData.CurrentDeviceData);
                        if (dto != null)
                        {
                            await GlobalData.Connection.UpdateDevice(dto);
                        }
                    }
                    else if (GlobalData.MonitoringSettings.UpdateDevice.HasValue && GlobalData.MonitoringSettings.UpdateDevice.Value > 0 && GlobalData.DeviceId != Guid.Empty)
                    {
                        // Base properties are due at four times the interval, the others at the interval itself.
                        var baseInterval = GlobalData.MonitoringSettings.UpdateDevice.Value;
                        var jitter = TimeSpan.FromSeconds(GlobalData.UpdateDeviceJitter);
                        var forceNow = count == -1;

                        if (forceNow || ReportScheduleHelper.IsDue("Device::UpdateBaseProperties", TimeSpan.FromSeconds(baseInterval * 4), jitter))
                        {
                            var dto = UpdateInfo(GlobalData.CurrentDeviceData);
                            if (dto != null)
                            {
                                await GlobalData.Connection.UpdateDevice(dto);
                            }
                        }

                        if (forceNow || ReportScheduleHelper.IsDue("Device::UpdateOthers", TimeSpan.FromSeconds(baseInterval), jitter))
                        {
                            GlobalData.servicesToWatch = await GlobalData.Connection.GetServiceToWatch();
                            await UpdateController.UpdateDeviceInfoInDatabase();

                            // Power states that could not be sent are tried again; the ones sent leave the queue.
                            for (int j = GlobalData.NotSendedPowerstates.Count - 1; j >= 0; j--)
                            {
                                if (await GlobalData.Connection.SetPowerState(GlobalData.NotSendedPowerstates[j]))
                                {
                                    GlobalData.NotSendedPowerstates.RemoveAt(j);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("Tick: " + ex);
                }

                GlobalData.Tick++;
            }
            return true;
        }

        public async Task<bool> SendHeartBeat()
        {
            var success = await GlobalData.Connection.SendHeartBeat(await NewHeartBeat());
            // After a failed send the rhythm drops to 60 s; a successful one restores 300 s (announced with a second beat).
            if (!success)
            {
                if (GlobalData.MonitoringSettings.HeartBeat.GetValueOrDefault() != 60)
                {
                    _logger.LogError("Write HeartBeat failed.");
                    GlobalData.MonitoringSettings.HeartBeat = 60;
                }
            }
            else if (GlobalData.MaintenanceModeCounter > 0)
            {
                GlobalData.MaintenanceModeCounter++;
                if (GlobalData.MaintenanceModeCounter >= 10)
                {
                    GlobalData.MonitoringSettings.HeartBeat = 300;
                    GlobalData.MaintenanceModeCounter = 0;
                    success = await GlobalData.Connection.SendHeartBeat(await NewHeartBeat());
                }
            }
            else if (GlobalData.MonitoringSettings.HeartBeat.GetValueOrDefault() != 300)
            {
                GlobalData.MonitoringSettings.HeartBeat = 300;
                success = await GlobalData.Connection.SendHeartBeat(await NewHeartBeat());
            }

            _logger.LogInformation($"HeartBeat: {success} {DateTime.Now}");
            return success;
        }

        private async Task<HeadHeartBeatData> NewHeartBeat()
        {
            return new HeadHeartBeatData()
            {
                DeviceGuid = GlobalData.DeviceId,
                HeartBeatRhythm = GlobalData.MonitoringSettings.HeartBeat.GetValueOrDefault(300),
                HeartBeat = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                IsRemoteAvailable = welreTix.netcore.DeviceInfo.HardwareLibrary.Utils.IsRemoteRunning(),
                BatteryInfo = AccuInfoHelper.GetBatteryInfo(),
                DeviceLocation = await GeoLocationController.GetGeoLocation()
            };
        }

        #endregion

        #region ids in the registry

        private static RegistryKey OpenServiceClient()
        {
            return Registry.LocalMachine.CreateSubKey(ServiceClientKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
        }

        public bool WriteAssignemtCodeToRegistry(string assignmentCode)
        {
            // Twelve zeros stand for "no assignment" and are stored as the all-zero Guid string.
            if (assignmentCode == "000000000000")
            {
                assignmentCode = Guid.Empty.ToString();
            }
            try
            {
                using var key = OpenServiceClient();
                key.SetValue("AssignmentId", assignmentCode);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("WriteAssignemtCodeToRegistry: " + ex.Message);
                return false;
            }
        }

        public bool WriteIdsToLocalMachine(Reseller resellerFirst)
        {
            if (resellerFirst == null)
            {
                return false;
            }
            try
            {
                using var key = OpenServiceClient();
                // Empty ids are skipped, so stored values are kept rather than overwritten with blanks.
                if (resellerFirst.DeviceId != Guid.Empty) key.SetValue("HardwareGuid", resellerFirst.DeviceId.ToString());
                if (resellerFirst.ResellerId != null && resellerFirst.ResellerId != Guid.Empty) key.SetValue("ResellerGuid", resellerFirst.ResellerId.ToString());
                if (resellerFirst.CustomerId != null) key.SetValue("CustomerGuid", resellerFirst.CustomerId.ToString());
                if (resellerFirst.GroupId != null) key.SetValue("GroupGuid", resellerFirst.GroupId.ToString());
                if (resellerFirst.MandantId != null) key.SetValue("MandantGuid", resellerFirst.MandantId.ToString());
                if (resellerFirst.LicenseGuid != Guid.Empty) key.SetValue("DeviceLicenseId", resellerFirst.LicenseGuid.ToString());
                if (resellerFirst.OrderId != Guid.Empty) key.SetValue("OrderGuid", resellerFirst.OrderId.ToString());
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("WriteIdsToLocalMachine: " + ex.Message);
                return false;
            }
        }

        public Reseller? GetResellerFromCurrentUser()
        {
            return ReadReseller(Registry.CurrentUser, RegistryView.Default);
        }

        public Reseller? GetResellerFromLocalMachine()
        {
            return ReadReseller(Registry.LocalMachine, RegistryView.Default);
        }

        public Reseller? GetResellerFromLocalMachine32Bit()
        {
            return ReadReseller(null, RegistryView.Registry32);
        }

        /// <summary>
        /// The ids in the ServiceClient key of the given hive (the 32-bit view of HKLM when no hive is given);
        /// null when the key or the device id is missing.
        /// </summary>
        private Reseller? ReadReseller(RegistryKey? hive, RegistryView view)
        {
            try
            {
                // Only the base key opened here is closed; the given hive stays open.
                using var opened = hive == null ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view) : null;
                using var key = (hive ?? opened).OpenSubKey(ServiceClientKey);
                if (key == null)
                {
                    return null;
                }
                var values = key.GetValueNames().ToDictionary(x => x, x => key.GetValue(x)?.ToString() ?? "");
                var reseller = welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.LinuxUtils.TransformReseller(values);
                return reseller.DeviceId == Guid.Empty && reseller.ResellerId == null ? null : reseller;
            }
            catch (Exception ex)
            {
                _logger.LogError("ReadReseller: " + ex.Message);
                return null;
            }
        }

        public void WriteNewIdToRegistry(Dictionary<DeviceResellerBackupEnum, Guid> guids)
        {
            try
            {
                using var key = OpenServiceClient();
                foreach (var pair in welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.LinuxUtils.TransformKeys(guids))
                {
                    key.SetValue(pair.Key, pair.Value);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("WriteNewIdToRegistry: " + ex.Message);
            }
        }

        public void RemoveFromRegistry(List<DeviceResellerBackupEnum> removeKeys)
        {
            var names = welreTix.netcore.DeviceInfo.HardwareLibrary.Linux.LinuxUtils.TransformKeys(removeKeys.ToDictionary(x => x, x => Guid.Empty)).Keys;
            foreach (var name in names)
            {
                DeleteValue(name);
            }
        }

        public void DeleteAssignmentIdFromRegistry()
        {
            DeleteValue("AssignmentId");
        }

        public void DeleteAutoLicenseFromRegistry()
        {
            DeleteValue("AutoLicense");
        }

        public void DeleteAutoAutomateItFromRegistry()
        {
            DeleteValue("AutoAutomateIt");
        }

        public void DeletePManagementFromRegistry()
        {
            DeleteValue("PManagement");
        }

        private void DeleteValue(string name)
        {
            try
            {
                using var key = OpenServiceClient();
                key.DeleteValue(name, false);
            }
            catch (Exception ex)
            {
                _logger.LogError("DeleteValue " + name + ": " + ex.Message);
            }
        }

        #endregion
    }
}
