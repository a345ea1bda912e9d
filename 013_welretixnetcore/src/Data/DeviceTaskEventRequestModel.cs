/*
 * Names a device, a LastLookup time and the task event subtypes of interest.
 */
using System;
using System.Collections.Generic;
using welreTix.netcore.Enum;

namespace welreTix.netcore.Data
{
    public class DeviceTaskEventRequestModel
    {
        public Guid DeviceId { get; set; }
        public DateTimeOffset LastLookup { get; set; }
        public List<DeviceTaskEventSubType> EventSubType { get; set; }
    }
}
