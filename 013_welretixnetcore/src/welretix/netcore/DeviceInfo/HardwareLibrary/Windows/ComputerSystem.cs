/*
 * Gathers a description of the host machine into one ComputerSystem object, using one of two
 * paths. On Windows, GetComputerSystem reads the first Win32_ComputerSystem instance through WMI.
 * It then pulls disks, graphics, cached touch data and the joined domain from other sources. On
 * Linux, GetComputerLinuxSystem combines shell output, SMBIOS readers and an LSHW scan. Any member
 * a path does not reach keeps its default value. GetAvailableTouchpoints is a separate call into
 * user32, and neither builder uses it.
 */
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using System.DirectoryServices.ActiveDirectory;
using welreTix.netcore.Enum;
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows
{
    /// <summary>
    /// Plain property bag: each builder creates one instance, fills it in place and returns it.
    /// </summary>
    public class ComputerSystem
    {
        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(int nIndex);
        public welreTix.netcore.Enum.BootState ChassisBootupState { get; set; }
        public string DnsHostName { get; set; }
        public string SystemType { get; set; }
        public welreTix.netcore.Enum.PcRole PcType { get; set; }
        public welreTix.netcore.Enum.Role DomainRole { get; set; }
        public string DomainName { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string MotherBoardManufacturer { get; set; }
        public welreTix.netcore.Enum.ThermalState ThermalState { get; set; }
        public int AvailableTouchpoints { get; set; }
        public List<InputDevice> AvailableInputDevices { get; set; }
        public List<GraphicModule> GraphicModules { get; set; }
        public List<HardDisc> HardDiscs { get; set; }
        /// <summary>
        /// Builds the Linux variant. DomainRole, DomainName, ThermalState and the touch members are
        /// never set here, so they stay at enum zero, null or 0. This method catches no exceptions
        /// itself.
        /// </summary>
        internal static ComputerSystem GetComputerLinuxSystem()
        {
            ComputerSystem computerSystem = new ComputerSystem();
            LSHW lshw = new LSHW();
            computerSystem.DnsHostName = LinuxUtils.GetProcessOutput("hostname", "");
            computerSystem.Manufacturer = SMBiosLinux.GetSystemVendor();
            // The LSHW values (Discs, ChassisBootupState, Module, PCRole) are read only after
            // Start has run, so keep those reads below this call.
            lshw.Start();
            computerSystem.SystemType = LinuxUtils.GetCpuArchitectureLinux();
            computerSystem.MotherBoardManufacturer = SMBiosLinux.GetBoardName();
            computerSystem.HardDiscs = lshw.Discs;
            computerSystem.ChassisBootupState = lshw.ChassisBootupState;
            // Wraps the single module from lshw, so the list always has exactly one element, which
            // is whatever lshw.Module holds, including null.
            computerSystem.GraphicModules = new List<GraphicModule>() { lshw.Module }; 
            computerSystem.Model = LinuxUtils.GetSystemInfo("system", "product");
            computerSystem.PcType = lshw.PCRole;
            return computerSystem;
        }
        /// <summary>
        /// Returns the GetSystemMetrics result for index 95 unchanged.
        /// </summary>
        public static int GetAvailableTouchpoints()
        {
            return GetSystemMetrics(95);
        }

        /// <summary>
        /// Builds the Windows variant. A failure in the WMI part jumps to the outer catch, which
        /// skips the touch and domain steps. Failures in those two steps are caught on their own
        /// and do not affect the results already gathered.
        /// </summary>
        public static ComputerSystem GetComputerSystem()
        {
            ComputerSystem computerSystem = new ComputerSystem();
            
            try
            {
                ManagementScope scope = new ManagementScope(@"root\cimv2");
                SelectQuery query = new SelectQuery("SELECT * FROM Win32_ComputerSystem");
                ManagementObjectSearcher m = new ManagementObjectSearcher(scope, query);
                
                using (m)
                {
                    using (var mObjs = (m.Get()))
                    {
                        // Only the first instance is used, because the break at the end of the
                        // body stops the loop. If the query returns no instance, the WMI-based
                        // members keep their defaults, and disks and graphics are never collected.
                        foreach (ManagementObject mObj in mObjs)
                        {
                            object oChassisBootupState = GlobalData.GetManagementObjectProperty(mObj, "ChassisBootupState");
                            if (oChassisBootupState != null)
                            {
                                // WMI values arrive boxed, and unboxing needs an exact ushort. Any
                                // other boxed type throws InvalidCastException, which the outer
                                // handler catches; the object is then returned without touch and
                                // domain data.
                                computerSystem.ChassisBootupState = (welreTix.netcore.Enum.BootState)(ushort)oChassisBootupState;
                            }
                            object oPcType = GlobalData.GetManagementObjectProperty(mObj, "PCSystemType");
                            if (oPcType != null)
                            {
                                computerSystem.PcType = (welreTix.netcore.Enum.PcRole)(ushort)oPcType;
                            }               
                            object oDomainRole = GlobalData.GetManagementObjectProperty(mObj, "DomainRole");
                            if (oDomainRole != null)
                            {
                                computerSystem.DomainRole = (welreTix.netcore.Enum.Role)(ushort)oDomainRole;
                            }
                            object oThermalState = GlobalData.GetManagementObjectProperty(mObj, "ThermalState");
                            if (oThermalState != null)
                            {
                                computerSystem.ThermalState = (welreTix.netcore.Enum.ThermalState)(ushort)oThermalState;
                            }

                            // Null string properties become empty strings, so callers get ""
                            // rather than null here and for Model.
                            computerSystem.DnsHostName = (string)GlobalData.GetManagementObjectProperty(mObj, "DNSHostName") ?? string.Empty;
                            computerSystem.SystemType = (string)GlobalData.GetManagementObjectProperty(mObj, "SystemType") ?? string.Empty;
                            computerSystem.Manufacturer = (string)GlobalData.GetManagementObjectProperty(mObj, "Manufacturer") ?? string.Empty;                           
                            if (GlobalData.amtTestDevice)
                            {
                                computerSystem.Model = "NUC6i7KYK";
                            }
                            else
                            {
                                computerSystem.Model = (string)GlobalData.GetManagementObjectProperty(mObj, "Model") ?? string.Empty;
                            }
                            // Only the OS minor version is checked. With minor 1 the board maker
                            // comes from BaseBoard, with no empty-string fallback, so it can be
                            // null. Otherwise it comes from the SystemFamily WMI property.
                            if (System.Environment.OSVersion.Version.Minor == 1)
                            {
                                computerSystem.MotherBoardManufacturer = BaseBoard.GetBaseBoard()?.Manufactory;
                            }
                            else
                            {
                                computerSystem.MotherBoardManufacturer = (string)GlobalData.GetManagementObjectProperty(mObj, "SystemFamily") ?? string.Empty;
                            }
                            computerSystem.HardDiscs = HardDisc.GethardDiscs();
                            computerSystem.GraphicModules = GraphicModule.GetGraphic();
                            break;
                        }
                    }
                }


                try
                {

                    // Touch values come from cached GlobalData rather than
                    // GetAvailableTouchpoints. With no cache, AvailableTouchpoints stays 0 and
                    // AvailableInputDevices stays null.
                    if (GlobalData.CurrentTouchData != null)
                    {
                        computerSystem.AvailableTouchpoints = GlobalData.CurrentTouchData.AvailableTouchPoints;
                        computerSystem.AvailableInputDevices = GlobalData.CurrentTouchData.AvailableInputDevices;

                        GlobalData.logger.Info("AvailableTouchpoints: " + computerSystem.AvailableTouchpoints.ToString());
                        // The count is logged only when the list exists, since reading Count on
                        // null would throw.
                        if (GlobalData.CurrentTouchData.AvailableInputDevices != null)
                        {
                            GlobalData.logger.Info("AvailableInputDevices: " + computerSystem.AvailableInputDevices.Count.ToString());
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    GlobalData.logger.Error("GetAvailableTouchpoints" + ex.ToString());
                }

                try
                {
                    // Set before the lookup so that, if GetComputerDomain throws (for example on a
                    // machine not joined to a domain), the empty catch below leaves DomainName as
                    // "" instead of null.
                    computerSystem.DomainName = string.Empty;

                        string value = ((ActiveDirectoryPartition)Domain.GetComputerDomain()).Name;
                        if (!string.IsNullOrEmpty(value))
                        {
                             computerSystem.DomainName = value;
                        }
                        else
                        {
                            computerSystem.DomainName = string.Empty;
                        }
                }

                
                catch (System.Exception)
                {
                }
            }
            catch (System.Exception ex)
            {
                GlobalData.logger.Error($"GetComputerSystem: " + ex.ToString());
            }
            // Returned even after a logged failure, so it may be only partly filled.
            return computerSystem;
        }
    }

    
}
