/*
 * One drive of a device, linked by DeviceGuid, with its letter, name, serial, capacity and used
 * space, BitLocker state and key, and SMART status; both sizes are nullable.
 */
using System;

namespace welreTix.netcore.Data
{
    public class DriveInformationDeviceDto
    {
        public bool IsReady { get; set; }

        public Guid DeviceGuid { get; set; }
        public string DriveLetter { get; set; }
        public string Name { get; set; }
        public long? MemoryCapacity { get; set; }
        public long? MemoryUsed { get; set; }
        public string Serial { get; set; }
        public bool BitLockerIsActiv { get; set; }
        public string BitLockerKey { get; set; }
        public string SmartStatus { get; set; }
    }
}
