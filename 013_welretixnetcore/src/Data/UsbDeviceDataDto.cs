using System;
using System.Collections.Generic;

namespace welreTix.netcore.Data
{
    /// <summary>
    /// A USB device as the device reports it, and as the USB watcher keeps it on its attention
    /// list. Connected and the plugged time tell an arrival from a removal.
    /// </summary>
    public class UsbDeviceDataDto : ICloneable
    {
        public Guid DeviceId { get; set; }
        public string UsbDeviceID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Manufacturer { get; set; }
        public bool Connected { get; set; }
        public DateTime? PluggedTime { get; set; }
        public bool WatchDevice { get; set; }
        public bool WhiteListed { get; set; }
        public UsbDeviceClass DeviceClass { get; set; }
        public List<DriveInformationDeviceDto> Drives { get; set; }

        public void SetPluggedTime(DateTime date)
        {
            PluggedTime = date;
        }

        public void AddDrive(DriveInformationDeviceDto drive)
        {
            Drives ??= new List<DriveInformationDeviceDto>();
            Drives.Add(drive);
        }

        /// <summary>
        /// A shallow copy: the copy shares the Drives list.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
