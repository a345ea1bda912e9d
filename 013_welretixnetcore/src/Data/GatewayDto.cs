/*
 * Wraps a list of BasicDeviceDto objects for a gateway.
 */
using System.Collections.Generic;
using welreTix.netcore.Enum;

namespace welreTix.netcore.Data
{
    public class GatewayDto
    {
        public List<BasicDeviceDto> BasicDevices { get; set; }
    }
}
