/*
 * Asks for a license for one device under a reseller and customer. Service and LicenseId are
 * nullable and may be left out.
 */
using System;

namespace welreTix.netcore.Data
{
    public class LicenseCreation
    {
        public Guid DeviceId { get; set; }
        public PortalEnum? Service { get; set; }
        public Guid ResellerId { get; set; }
        public Guid CustomerId { get; set; }
        public Guid? LicenseId { get; set; }
    }
}
