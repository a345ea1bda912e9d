/*
 * Holds one driver's device, provider, INF name and version, and builds a lowercase search string
 * from three of them.
 */
using System;
using System.Linq;
using System.Management;
using welreTix.netcore.Data;
using Newtonsoft.Json;

namespace welreTix.netcore.Controller
{
    public class Drivers
    {
        public string DeviceName { get; set; }
        public string DriverProviderName { get; set; }
        public string InfName { get; set; }
        public string DriverVersion { get; set; }
        public string Hay { get; set; }

        internal void GetHash()
        {
            // Version is left out, and null parts join as empty text.
            Hay = string.Join(" ", DeviceName, DriverProviderName, InfName).ToLowerInvariant();
        }
    }
}
