/*
 * Plain data holder of Guid identifiers for a device, gateway, reseller, customer, Mandant, user
 * auth and task, plus the session kind from SessionsEnum.
 */
using System;

namespace welreTix.remoteHostServer
{
    public class PasswordGatewayId
    {
        public Guid DeviceId { get; set; }
        public Guid GatewayId { get; set; }
        public Guid ResellerId { get; set; }
        public Guid CustomerId { get; set; }
        public Guid MandantId { get; set; }
        public Guid UserAuthId { get; set; }
        public Guid TaskId { get; set; }
        public SessionsEnum Sessions { get; set; }

    }
}
