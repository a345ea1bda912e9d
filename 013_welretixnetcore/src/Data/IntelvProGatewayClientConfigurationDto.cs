/*
 * Ties a device id to an optional URL and optional raw credential bytes.
 */
using System;

namespace welreTix.netcore.Data
{
    public class IntelvProGatewayClientConfigurationDto
    {
        public Guid Id { get; set; }
        public Guid DeviceId { get; set; }
        public string? DeviceUrl { get; set; }
        public byte[]? UserCredentials { get; set; }
    }
}
