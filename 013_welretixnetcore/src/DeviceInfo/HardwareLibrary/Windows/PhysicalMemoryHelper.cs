using System.Management;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows
{
    /// <summary>
    /// Windows twin of the Linux PhysicalMemoryHelper: the installed physical memory in bytes.
    /// </summary>
    public class PhysicalMemoryHelper
    {
        public static long GetMaxPhysicalMemoryAvailability()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem"))
            {
                foreach (ManagementObject system in searcher.Get())
                {
                    return Convert.ToInt64(system["TotalPhysicalMemory"]);
                }
            }
            return 0;
        }
    }
}
