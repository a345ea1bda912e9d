/*
 * Bundles a device id with its controller details as JSON text and a has-controller flag, without
 * a timestamp.
 */
using System;
using System.Text.Json.Serialization;

namespace welreTix.netcore.Data
{
    public class InsertOrUpdateDeviceProxmoxControllerInfoDto
    {
        public Guid DeviceId { get; set; }
        public string ProxmoxDeviceInfoJson { get; set; }
        public bool HasProxmoxController { get; set; }
    }
}
