/*
 * Describes a device's IP and MAC addresses, its DHCP flag and a subnet value held as an integer.
 */
using System;

namespace welreTix.netcore.Data
{
    public class SlaveDeviceDto
    {
        public Guid DeviceId { get; set; }
        public string IpAdress { get; set; }
        public bool IsDhcp { get; set; }
        public string MacAddress { get; set; }
        public int Subnet { get; set; }
    }
}
