/*
 * Locates a device's gateway folder by path, gateway name and IP. The folder's user name and
 * password are held as byte arrays rather than strings.
 */
using welreTix.netcore.Data;

using System;

namespace welreTix.netcore.Data
{
    public class DeviceGatewayFolderCredentialsDto
    {
        public Guid DeviceId { get; set; }
        public string GatewayFolderPath { get; set; }
        public string GatewayName { get; set; }
        public string GatewayIP { get; set; }
        public byte[] GatewayFolderUsername { get; set; }
        public byte[] GatewayFolderPassword { get; set; }
    }
}
