/*
 * Assembles a ComputerSystem from the output of the hostname command, the SMBiosLinux vendor,
 * board and product values, and the fields of one LSHW instance. All LSHW properties are read only
 * after its Start call, which comes before the first of them.
 */
using welreTix.netcore.Data;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Linux;

public class ComputerSystemHelper
{
    public static ComputerSystem GetComputerLinuxSystem()
    {
        ComputerSystem computerSystem = new ComputerSystem();
        LSHW lshw = new LSHW();

        computerSystem.DnsHostName = LinuxUtils.GetProcessOutput("hostname", "");
        computerSystem.Manufacturer = SMBiosLinux.GetSystemVendor();
        lshw.Start();
        computerSystem.SystemType = lshw.Family;
        computerSystem.MotherBoardManufacturer = SMBiosLinux.GetBoardName();

        computerSystem.HardDiscs = lshw.Discs;
        computerSystem.ChassisBootupState = lshw.ChassisBootupState;
        computerSystem.GraphicModules = lshw.Module;
        computerSystem.Model = SMBiosLinux.GetProductName();
        computerSystem.PcType = lshw.PCRole;

        return computerSystem;
    }
}
