/*
 * Holds a host URL, a URL, a host key and a gateway id; the setters are internal, so only code in
 * this assembly can assign them.
 */
using System;

namespace welreTix.netcore.Data.RemoteObjects.WebSocketsModel
{
    public class WebsocketWebResponse
    {
        public string HostUrl { get; internal set; }

        public string Url { get; internal set; }

        public string HostKey { get; internal set; }

        public Guid GatewayId { get; internal set; }
    }
}
