/*
 * Stores one device's update data as a JSON string with the offset time it was last updated.
 */
using System;
using System.Text.Json.Serialization;

namespace welreTix.netcore.Data
{

    public class IntelUpdateStatusDto
    {
        public Guid DeviceId { get; set; }
        public String IntelUpdateJson { get; set; }
        public DateTimeOffset LastUpdated { get; set; }
    }

 
}
