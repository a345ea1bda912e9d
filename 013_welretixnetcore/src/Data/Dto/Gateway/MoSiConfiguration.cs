using System.Collections.Generic;

namespace welreTix.netcore.Data.Dto.Gateway
{
    /// <summary>
    /// Activation state of the device and the gateway configurations that come with it.
    /// </summary>
    public class MoSiConfiguration
    {
        public bool IsDeviceActivated { get; set; }
        public List<GatewayConfiguration> GatewayConfigurations { get; set; }
    }
}
