/*
 * Request body that User.GetCert posts: owner and device Guids, a name, and an ActivationKey
 * holding the modulus and exponent of a newly generated RSA public key.
 */
using System;

namespace welreTix.remoteHostServer
{
    public class TransformForAmtDataTest
    {
        public ActivationKey Key { get; set; }
        public string Name { get; set; }
        public Guid CustomerId { get; set; }
        public Guid RessellerId { get; set; }
        public Guid MandantId { get; set; }
        public Guid DeviceId { get; set; }
    }
    /// <summary>
    /// Modulo holds the key's modulus bytes; IsAdmin is sent as a plain flag.
    /// </summary>
    public class ActivationKey
    {
        public byte[] Modulo { get; set; }
        public int Exponent { get; set; }
        public bool IsAdmin { get; set; }
    }
}
