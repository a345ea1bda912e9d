using System.Management;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Windows system protection (restore points) of the device's drives.
    /// </summary>
    public static class RecoveryController
    {
        /// <summary>
        /// Turns system protection on for a drive (SystemRestore.Enable); false when WMI refuses.
        /// </summary>
        public static bool EnableSystemProtection(string drive)
        {
            try
            {
                using var restore = new ManagementClass(new ManagementScope(@"\\.\root\default"), new ManagementPath("SystemRestore"), null);
                using var parameters = restore.GetMethodParameters("Enable");
                parameters["Drive"] = drive;
                using var result = restore.InvokeMethod("Enable", parameters, null);
                var code = Convert.ToUInt32(result?["ReturnValue"] ?? 1u);
                GlobalData.logger?.Info($"EnableSystemProtection {drive}: {code}");
                return code == 0;
            }
            catch (Exception ex)
            {
                GlobalData.logger?.Error("EnableSystemProtection " + drive + ": " + ex.Message);
                return false;
            }
        }
    }
}
