/*
 * Carries the same SecurityState field as AdditionalFieldsDto, plus a DeviceId Guid naming the
 * device.
 */
using System;

namespace welreTix.netcore.Data
{
    public class AdditionalFieldsOfflineDto
    {
        public SecurityState SecurityStates { get; set; }
        public Guid DeviceId { get; set; }
    }
}
