/*
 * Emergency plan settings for one reference id under a mandant. It holds the plan type, an active
 * flag, independent boolean actions and a default bootable ISO name.
 */
using welreTix.netcore.Enum;
using System;

namespace welreTix.netcore.Data
{
    public class SpdEmergencyPlanDto
    {
        public Guid MandantId { get; set; }

        public Guid ReferenceId { get; set; }

        public SpdEmergencyPlanType Type { get; set; }

        public bool PlanIsActive { get; set; }

        public bool IsolateDevice { get; set; }

        public bool RebootAndBoot { get; set; }

        public string DefaultBootableIso { get; set; }

        public bool ScanAndClean { get; set; }

        public bool AutomaticReactivate { get; set; }

        public bool DeactivateBitLocker { get; set; }
    }
}
