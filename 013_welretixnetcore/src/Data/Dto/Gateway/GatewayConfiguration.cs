using System;

namespace welreTix.netcore.Data.Dto.Gateway
{
    /// <summary>
    /// A configuration the backend has switched on for this gateway device.
    /// </summary>
    public class GatewayConfiguration
    {
        public Guid DeviceID { get; set; }
        public GatewayConfigurationType ConfigurationType { get; set; }
    }
}
