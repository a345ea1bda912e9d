/*
 * Holds a device's Plug and Play device list as text, plus whether errors or unknown devices
 * should raise incidents.
 */
using System;

namespace welreTix.netcore.Data
{
    public class DeviceManagerDataDto
    {
        public Guid DeviceId { get; set; }
        public bool IncidentOnError { get; set; }
        public bool IncidentOnUnknown { get; set; }
        public string PnPDeviceDataList { get; set; }
    }

}
