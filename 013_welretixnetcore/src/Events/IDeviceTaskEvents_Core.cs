using System.Threading.Tasks;

namespace welreTix.netcore.Events
{
    /// <summary>
    /// Handles the device task events the backend sends (remote, file transfer, power...).
    /// </summary>
    public interface IDeviceTaskEvents_Core
    {
        Task CheckForDeviceEvents();
        bool DeviceShutDown();
        bool DeviceReboot();
    }
}
