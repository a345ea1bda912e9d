/*
 * Carries a device id and whether its Wake-on-LAN should be active.
 */
using System;

namespace welreTix.netcore.Data
{
    public class WakeOnLanUpdateDto
    {
        public Guid DeviceId { get; set; }
        public bool WakeOnLanActive { get; set; }
    }
}
