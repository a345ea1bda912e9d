using welreTix.netcore.Data;
using Microsoft.Win32;
using System;
using System.Management;

namespace welreTix.netcore.Helper
{
    public class HardwareSecurityChecker
    {
        public bool IsSecureBootEnabled()
        {
            using var key = Registry.LocalMachine.OpenSubKey(
                @"SYSTEM\CurrentControlSet\Control\SecureBoot\State");
            // A missing key or a non-integer value reads as 0, i.e. Secure Boot disabled.
            int enabled = key?.GetValue("UEFISecureBootEnabled") is int value ? value : 0;
            return enabled == 1;
        }

        public TpmStatus GetTpmStatus()
        {
            using var searcher = new ManagementObjectSearcher(
                @"root\CIMV2\Security\MicrosoftTpm",
                "SELECT * FROM Win32_Tpm");

            using var collection = searcher.Get();
            // Only the first TPM instance is evaluated; with none present the status is None.
            foreach (ManagementObject tpm in collection)
            {
                using (tpm)
                {
                    TpmStatus status = TpmStatus.None;

                    if (GetTpmBoolean(tpm, "IsEnabled"))
                        status |= TpmStatus.Enabled;

                    if (GetTpmBoolean(tpm, "IsActivated"))
                        status |= TpmStatus.Activated;

                    if (GetTpmBoolean(tpm, "IsOwned"))
                        status |= TpmStatus.Owned;

                    return status;
                }
            }

            return TpmStatus.None;
        }

        /// <summary>
        /// Throws if the WMI method fails, returns a nonzero code or yields a non-boolean, so
        /// callers must handle exceptions.
        /// </summary>
        private static bool GetTpmBoolean(ManagementObject tpm, string methodName)
        {
            using var output = tpm.InvokeMethod(methodName, null, null);
            if (output == null || Convert.ToUInt32(output["ReturnValue"]) != 0)
                throw new InvalidOperationException($"TPM method {methodName} failed.");
            object? value = output[methodName];
            if(value is bool v)
                return v;
            else
                throw new InvalidOperationException($"Invalid TPM result for {methodName}.");
        }
    }
}
