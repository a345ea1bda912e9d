/*
 * Bundles a device id with its controller details serialized as a JSON string, a has-controller
 * flag and an offset timestamp.
 */
using System;
using System.Text.Json.Serialization;

namespace welreTix.netcore.Data
{
    public class InsertOrUpdateDeviceHypervControllerInfoDto
    {
        public Guid DeviceId { get; set; }
        public string HypervDeviceInfoJson { get; set; }
        public bool HasHypervController { get; set; }
        public DateTimeOffset TimeStamp { get; set; }
    }
}
