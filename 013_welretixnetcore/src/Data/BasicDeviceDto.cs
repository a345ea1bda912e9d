/*
 * Identifies a basic device by Guid, optional name and serial number, and its BasicDeviceType.
 */
using System;

using welreTix.netcore.Enum;

namespace welreTix.netcore.Data
{
    public class BasicDeviceDto
    {
        public Guid DeviceId { get; set; }
        public string? Name { get; set; }
        public string? SerialNumber { get; set; }
        public BasicDeviceType BasicDeviceType { get; set; }

    }
}
