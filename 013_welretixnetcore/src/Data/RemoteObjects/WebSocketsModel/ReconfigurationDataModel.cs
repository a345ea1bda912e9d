/*
 * Carries a device id, a key, an IP address and a StopGatewayEnum message for reconfiguration.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.WebSocketsModel
{
    public class ReconfigurationDataModel
    {
        public Guid DeviceId { get; set; }

        public string Key { get; set; }

        public StopGatewayEnum Message { get; set; }

        public string Ip { get; set; }
    }
}
