/*
 * Ties a third-party license of a given type to a reseller and a customer, with its key kept as
 * raw bytes.
 */
using System;

namespace welreTix.netcore.Data
{
    public class CustomerThirdpartyLicenseDto
    {
        public Guid    Id { get; set; }
        public string  MandantId { get; set; }
        public Guid    ResellerId { get; set; }
        public Guid    CustomerId { get; set; }
        public CustomerThirdpartyLicenseType  LicenseType { get; set; }
        public byte[]  LicenseKey { get; set; }
    }
}
