using System;
using System.Collections.Generic;

namespace welreTix.netcore.DeviceInfo.HardwareLibrary.Windows
{
    /// <summary>
    /// SMBIOS structure of type 1 (system information). The string fields hold the 1-based number of their string.
    /// </summary>
    public class SystemInformation
    {
        public string Manufacturer { get; set; }
        public string ProductName { get; set; }
        public string Version { get; set; }
        public string SerialNumber { get; set; }
        public Guid? UUID { get; set; }

        public SystemInformation(List<string> list, byte[] data)
        {
            Manufacturer = SMBiosString.Get(list, data, 0x04);
            ProductName = SMBiosString.Get(list, data, 0x05);
            Version = SMBiosString.Get(list, data, 0x06);
            SerialNumber = SMBiosString.Get(list, data, 0x07);
            if (data.Length >= 0x18)
            {
                var uuid = new byte[16];
                Array.Copy(data, 0x08, uuid, 0, 16);
                UUID = new Guid(uuid);
            }
        }
    }

    /// <summary>
    /// SMBIOS structure of type 2 (base board): its strings in the order the specification gives them.
    /// </summary>
    public class BaseBoardDevice
    {
        public string Manufacturer { get; set; }
        public string Product { get; set; }
        public string Version { get; set; }
        public string SerialNumber { get; set; }

        public BaseBoardDevice(List<string> list)
        {
            Manufacturer = list.Count > 0 ? list[0].Trim() : null;
            Product = list.Count > 1 ? list[1].Trim() : null;
            Version = list.Count > 2 ? list[2].Trim() : null;
            SerialNumber = list.Count > 3 ? list[3].Trim() : null;
        }
    }

    /// <summary>
    /// SMBIOS structure of type 4 (processor).
    /// </summary>
    public class Proccessor
    {
        public string SocketDesignation { get; set; }
        public string Manufacturer { get; set; }
        public string Version { get; set; }
        public string ProcessorId { get; set; }
        public int MaxSpeed { get; set; }
        public int CurrentSpeed { get; set; }
        public int CoreCount { get; set; }
        public int ThreadCount { get; set; }

        public Proccessor(byte[] data, List<string> list)
        {
            SocketDesignation = SMBiosString.Get(list, data, 0x04);
            Manufacturer = SMBiosString.Get(list, data, 0x07);
            if (data.Length >= 0x10)
            {
                ProcessorId = BitConverter.ToUInt64(data, 0x08).ToString("X16");
            }
            Version = SMBiosString.Get(list, data, 0x10);
            if (data.Length >= 0x18)
            {
                MaxSpeed = data[0x15] << 8 | data[0x14];
                CurrentSpeed = data[0x17] << 8 | data[0x16];
            }
            if (data.Length > 0x25)
            {
                CoreCount = data[0x23];
                ThreadCount = data[0x25];
            }
        }
    }

    internal static class SMBiosString
    {
        /// <summary>
        /// The string a structure's byte at offset names (1-based; 0 = none).
        /// </summary>
        internal static string Get(List<string> list, byte[] data, int offset)
        {
            if (offset >= data.Length || data[offset] == 0 || data[offset] > list.Count)
            {
                return null;
            }
            return list[data[offset] - 1].Trim();
        }
    }
}
