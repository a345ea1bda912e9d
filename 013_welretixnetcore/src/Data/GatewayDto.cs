using System.Collections.Generic;
using welretix.netcore.Enum;

namespace welretix.netcore.Data
{
    /// <summary>
    /// Gateway payload listing the basic devices behind the gateway.
    /// </summary>
    public class GatewayDto
    {
        public List<BasicDeviceDto> BasicDevices { get; set; }
    }
}
