using System.Threading.Tasks;
using welreTix.netcore.Data;

namespace welreTix.netcore.Interfaces
{
    /// <summary>
    /// The platform-independent device core: login/check, ticks, heartbeat and reports.
    /// </summary>
    public interface IDeviceInfo_Core
    {
        void SaveData();
        void SendAllReports();
        Task SendHeartBeat();
        NewDeviceDto GetDeviceInfo();
        Task ReportTimer();
        Task TriggerTimer(bool firststart);
        Task<bool> ValidateDevice();
        Task<DeviceDto?> CheckDevice(bool isOffline = false);
        bool AllowCtrlAltDel();
        Task CheckOsVersion();
    }
}
