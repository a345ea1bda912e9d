/*
 * Carries the JSON reply that User.GetCert deserializes: PWD and both AdminData byte arrays arrive
 * RSA-encrypted in 256-byte blocks.
 */
using System;

namespace welreTix.remoteHostServer
{
    public class GetAdminData
    {
        public GetAdminDataInterim AdminData { get; set; }
        public byte[] PWD { get; set; }
        public Guid CustomerId { get; set; }
        public Guid RessellerId { get; set; }
        public Guid MandantId { get; set; }
        public bool Type { get; set; }
    }
}
