/*
 * The identifier set of PasswordGatewayId without GatewayId: Guids for device, reseller, customer,
 * Mandant, user auth and task, plus a SessionsEnum value.
 */
using System;

namespace welreTix.remoteHostServer
{
    public class PasswordModel
    {
        public Guid DeviceId { get; set; }
        public Guid ResellerId { get; set; }
        public Guid CustomerId { get; set; }
        public Guid MandantId { get; set; }
        public Guid UserAuthId { get; set; }
        public Guid TaskId { get; set; }
        public SessionsEnum Sessions { get; set; }

    }
}
