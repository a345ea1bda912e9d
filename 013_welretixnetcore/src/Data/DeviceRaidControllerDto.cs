/*
 * Describes one RAID controller on a device. Index tells it apart from others on the same device,
 * and Monitor marks whether it is watched. It also carries version, status, RAID details, log,
 * serial number, a numeric warning status and raw information text.
 */
using System;

namespace welreTix.netcore.Data
{
    public class DeviceRaidControllerDto
    {
        public Guid DeviceId { get; set; }
        public int Index { get; set; }
        public string Name { get; set; }
        public string VersionInfo { get; set; }
        public string Status { get; set; }
        public bool Monitor { get; set; }
        public string RaidInfo { get; set; }
        public string Log { get; set; }
        public string SerialNumber { get; set; }
        public int WarningStatus { get; set; }
        public string RAWInformation { get; set; }
    }
}
