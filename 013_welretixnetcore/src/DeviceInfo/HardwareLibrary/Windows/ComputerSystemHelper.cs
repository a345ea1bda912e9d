using System.Management;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows
{
    /// <summary>
    /// The computer system of a Windows device from WMI (Win32_ComputerSystem), with its disks and graphics modules;
    /// the Windows twin of Linux.ComputerSystemHelper.
    /// </summary>
    public static class ComputerSystemHelper
    {
        /// <summary>
        /// Never returns null; what WMI does not give stays unset. The touch fields come from the
        /// session helper's touch data, once it has been read.
        /// </summary>
        public static HardwareLibrary.ComputerSystem GetComputerSystem()
        {
            var computerSystem = new HardwareLibrary.ComputerSystem();
            try
            {
                using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem");
                foreach (ManagementObject item in searcher.Get())
                {
                    computerSystem.ChassisBootupState = (welreTix.netcore.Enum.BootState)Convert.ToInt32(item["ChassisBootupState"] ?? 0);
                    computerSystem.PcType = (welreTix.netcore.Enum.PcRole)Convert.ToInt32(item["PCSystemType"] ?? 0);
                    computerSystem.DomainRole = (welreTix.netcore.Enum.Role)Convert.ToInt32(item["DomainRole"] ?? 0);
                    computerSystem.ThermalState = (welreTix.netcore.Enum.ThermalState)Convert.ToInt32(item["ThermalState"] ?? 0);
                    computerSystem.DnsHostName = item["DNSHostName"]?.ToString() ?? string.Empty;
                    computerSystem.DomainName = item["Domain"]?.ToString() ?? string.Empty;
                    computerSystem.SystemType = item["SystemType"]?.ToString() ?? string.Empty;
                    computerSystem.Manufacturer = item["Manufacturer"]?.ToString() ?? string.Empty;
                    computerSystem.Model = item["Model"]?.ToString() ?? string.Empty;
                    computerSystem.MotherBoardManufacturer = item["SystemFamily"]?.ToString() ?? string.Empty;
                    break;
                }
                computerSystem.HardDiscs = HardDisc.GethardDiscs();
                computerSystem.GraphicModules = GraphicModuleHelper.GetGraphic();
            }
            catch (Exception ex)
            {
                GlobalData.logger?.Error("GetComputerSystem: " + ex.Message);
            }
            if (GlobalData.CurrentTouchData != null)
            {
                computerSystem.AvailableTouchpoints = GlobalData.CurrentTouchData.AvailableTouchPoints;
                computerSystem.AvailableInputDevices = GlobalData.CurrentTouchData.AvailableInputDevices;
            }
            return computerSystem;
        }
    }
}
