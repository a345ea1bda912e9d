/*
 * Trigger settings per device. TriggerType is nullable, so an unset trigger is null rather than
 * Attachment, the enum's 0 value.
 */
using welreTix.netcore.Enum;
using System;

namespace welreTix.netcore.Data
{
    public class SpdEmergencyPlanTriggerDto
    {
        public Guid DeviceId { get; set; }

        public SpdEmergencyPlanTriggerType? TriggerType { get; set; }

        public bool IsActive { get; set; }

        public bool OnCriticalVirus { get; set; }

        public bool OnVirus { get; set; }

    }
}
