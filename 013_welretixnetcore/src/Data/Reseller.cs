/*
 * Holds the same assignment values as CustomerInfo, with the ids typed as Guid. Everything starts
 * empty or null; LicenseGuid and OrderId are not nullable and start as Guid.Empty.
 */
using System;
using welreTix.netcore.Enum;

namespace welreTix.netcore.Data
{
    public class Reseller
    {
        public Guid DeviceId { get; set; } = Guid.Empty;
        public Guid? ResellerId { get; set; } = null;
        public Guid? CustomerId { get; set; } = null;
        public Guid? GroupId { get; set; } = null;
        public Guid? MandantId { get; set; } = null;
        public Guid LicenseGuid { get; set; } = Guid.Empty;
        public Guid OrderId { get; set; } = Guid.Empty;
        public string AssignmentId { get; set; } = null;
        public int? DeviceType { get; set; } = null;
        public bool? AutoLicense { get; set; } = null;
        public bool? AutoAutomateIt { get; set; } = null;
        public int? ModeType { get; set; } = null;
        public bool? PManagement { get; set; } = null;
    }
}
