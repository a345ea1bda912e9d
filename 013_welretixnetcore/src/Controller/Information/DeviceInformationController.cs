using System.Management;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller.Information
{
    /// <summary>
    /// Manufacturer, model, serial number and kind of this device (WMI on Windows, the DMI files
    /// under /sys on Linux), and a checksum over them that the licence data is tied to.
    /// </summary>
    public class DeviceInformationController
    {
        private DeviceInformation _deviceInformation;

        public Task<DeviceInformation> GetDeviceInformation()
        {
            var information = new DeviceInformation { DeviceTyp = (int)DeviceType.Workstation };

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                information.DeviceManufacturer = ReadWmi("Win32_ComputerSystem", "Manufacturer");
                information.DeviceModel = ReadWmi("Win32_ComputerSystem", "Model");
                information.DeviceSerialNumber = ReadWmi("Win32_BIOS", "SerialNumber");
                // ProductType 1 is a workstation, 2 a domain controller, 3 a server.
                if (ReadWmi("Win32_OperatingSystem", "ProductType") is "2" or "3")
                    information.DeviceTyp = (int)DeviceType.Server;
            }
            else
            {
                information.DeviceManufacturer = ReadDmi("sys_vendor");
                information.DeviceModel = ReadDmi("product_name");
                information.DeviceSerialNumber = ReadDmi("product_serial");
                // SMBIOS chassis types 17, 23 and 28 are server chassis.
                if (ReadDmi("chassis_type") is "17" or "23" or "28")
                    information.DeviceTyp = (int)DeviceType.Server;
            }

            _deviceInformation = information;
            return Task.FromResult(information);
        }

        /// <summary>
        /// SHA-256 (hex) over manufacturer, model and serial number of the last GetDeviceInformation.
        /// </summary>
        public string GetCheckSum()
        {
            var information = _deviceInformation ?? GetDeviceInformation().Result;
            var text = $"{information.DeviceManufacturer}|{information.DeviceModel}|{information.DeviceSerialNumber}";
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }

        private static string ReadWmi(string wmiClass, string property)
        {
            try
            {
                using var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {wmiClass}");
                foreach (var item in searcher.Get())
                    return item[property]?.ToString()?.Trim();
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        private static string ReadDmi(string name)
        {
            try
            {
                return File.ReadAllText(Path.Combine("/sys/class/dmi/id", name)).Trim();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }

    public class DeviceInformation
    {
        public int DeviceTyp { get; set; }
        public string DeviceManufacturer { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceSerialNumber { get; set; }
    }
}
