/*
 * Carries one device's automatic-update switch and the auto-update type chosen for it.
 */
using welreTix.netcore.Data;

using System;

namespace welreTix.netcore.Data
{
    public class ChocoDeviceAutoUdpateInfoDto
    {
        public Guid DeviceId { get; set; }
        public bool AutoUpdate { get; set; }
        public ChocoAutoUpdate AutoUpdateType { get; set; }
    }
}
