using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Hardware identity of the device and the salted hash the backend compares it with.
    /// </summary>
    public static class SecurityController
    {
        /// <summary>
        /// Hashes the salt plus each argument's string form, joined with no separator; a null
        /// argument adds nothing, a Guid adds its 36-character form. The result is 128 uppercase
        /// hex characters. Both sides of a comparison must pass the same values in the same order.
        /// </summary>
        public static string GetSha512CompareString(params object[] parameters)
        {
            var compareString = "<HASH_SALT>";
            foreach (var parameter in parameters)
            {
                if (parameter == null)
                {
                    continue;
                }
                if (parameter is Guid guid)
                {
                    compareString += guid.ToString();
                }
                else
                {
                    compareString += parameter.ToString();
                }
            }

            byte[] hash = SHA512.HashData(Encoding.UTF8.GetBytes(compareString));
            return BitConverter.ToString(hash).Replace("-", "");
        }

        /// <summary>
        /// Hash that identifies the device by its hardware: CPU, mainboard and disk serials and
        /// the device serial.
        /// </summary>
        public static string GenerateDeviceIDHardwareHash(string cpuSerial, string motherboardSerial, string hardDiskSerial, string deviceSerial)
        {
            return GetSha512CompareString(cpuSerial, motherboardSerial, hardDiskSerial, deviceSerial);
        }

        /// <summary>
        /// Serial number of the mainboard (Win32_BaseBoard); empty when it cannot be read.
        /// </summary>
        public static string GetMotherBoardSerialNumber()
        {
            return ReadWmiValue("SELECT SerialNumber FROM Win32_BaseBoard", "SerialNumber");
        }

        /// <summary>
        /// Processor id of the CPU (Win32_Processor); empty when it cannot be read.
        /// </summary>
        public static string GetCPUSerialNumber()
        {
            return ReadWmiValue("SELECT ProcessorId FROM Win32_Processor", "ProcessorId");
        }

        private static string ReadWmiValue(string query, string property)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementBaseObject item in searcher.Get())
                    {
                        var value = item[property]?.ToString()?.Trim();
                        if (!string.IsNullOrEmpty(value))
                        {
                            return value;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }
    }
}
