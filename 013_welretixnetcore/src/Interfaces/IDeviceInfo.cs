using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using welreTix.netcore.Data;
using welreTix.netcore.Enum;

namespace welreTix.netcore.Interfaces
{
    /// <summary>
    /// The platform part of the device (Windows, Linux): device data, ticks, reports and the
    /// registry/identity store of the agent.
    /// </summary>
    public interface IDeviceInfo
    {
        Task<bool> Tick(int count);
        Task<bool> ReportTick(int count);
        Task<bool> SendHeartBeat();
        NewDeviceDto GetDeviceInfo();
        DeviceUpdateModel? UpdateInfo(DeviceDto dto, bool first = false);
        List<WarnLimitsDto> GetAvailableWarnlimits();
        void InitializeReportService();
        string GetOs();
        string GetOsVersion();
        AgentMode GetCurrentInstalledMsiMode();
        bool WriteAssignemtCodeToRegistry(string assignmentCode);
        bool WriteIdsToLocalMachine(Reseller resellerFirst);
        Reseller? GetResellerFromCurrentUser();
        Reseller? GetResellerFromLocalMachine();
        Reseller? GetResellerFromLocalMachine32Bit();
        void WriteNewIdToRegistry(Dictionary<DeviceResellerBackupEnum, Guid> guids);
        void RemoveFromRegistry(List<DeviceResellerBackupEnum> removeKeys);
        void DeleteAssignmentIdFromRegistry();
        void DeleteAutoLicenseFromRegistry();
        void DeleteAutoAutomateItFromRegistry();
        void DeletePManagementFromRegistry();
    }
}
