/*
 * Holds the device, customer and reseller IDs read from the local machine registry, plus the
 * target environment that both REST clients read when their singletons are created. MainWindow
 * calls GetIdsForDevice on load, before the checks start, and DiagnosticsRestClient copies these
 * IDs into each report it sends.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;

namespace welreTix.diagnostics
{
    public static class GlobalData
    {
        #region Main Data
        public static Guid DeviceId { get; set; }
        public static Guid ResellerId { get; set; }
        public static Guid CustomerId { get; set; }

        /// <summary>
        /// Read only in each client's InitRestClient, so a change after a client's first Instance
        /// access has no effect on that client until InitRestClient runs again.
        /// </summary>
        public static EnviromentSate CurrentEnviroment { get; set; } = EnviromentSate.Productiv;

        public static bool GetIdsForDevice()
        {
            // Opens HKLM\Software\ServiceClient read-only; if that key is missing, rk is null and
            // all three IDs keep their current values.
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("Software", RegistryKeyPermissionCheck.ReadSubTree)
               .OpenSubKey("ServiceClient", RegistryKeyPermissionCheck.ReadSubTree);

            if (rk != null)
            {
                var tempDevice = string.Empty;
                try
                {
                    // A value stored as a non-string type becomes null through the as cast and is
                    // skipped below.
                    tempDevice = rk.GetValue("HardwareGuid") as string;
                }
                catch (Exception exc)
                {
                    //Ignore wrong registry value
                }
                if (!string.IsNullOrEmpty(tempDevice))
                {
                    Guid guidResult;
                    // Text that does not parse as a GUID leaves DeviceId unchanged, Guid.Empty if
                    // never set.
                    if (Guid.TryParse(tempDevice, out guidResult))
                    {
                        DeviceId = guidResult;
                    }
                }

                var tempCustomer = string.Empty;
                try
                {
                    tempCustomer = rk.GetValue("CustomerGuid") as string;
                }
                catch (Exception exc)
                {
                    //Ignore wrong registry value
                }
                if (!string.IsNullOrEmpty(tempCustomer))
                {
                    Guid guidResult;
                    if (Guid.TryParse(tempCustomer, out guidResult))
                    {
                        CustomerId = guidResult;
                    }
                }

                var tempReseller = string.Empty;
                try
                {
                    tempReseller = rk.GetValue("ResellerGuid") as string;
                }
                catch (Exception exc)
                {
                    //Ignore wrong registry value
                }
                if (!string.IsNullOrEmpty(tempReseller))
                {
                    Guid guidResult;
                    if (Guid.TryParse(tempReseller, out guidResult))
                    {
                        ResellerId = guidResult;
                    }
                }
            }
            // True whenever the method completes, even if no ID was found.
            return true;
        }
        #endregion
    }
}
